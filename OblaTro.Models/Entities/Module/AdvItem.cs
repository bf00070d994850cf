/*
 * An advertisement keyed by Guid, with a title, description, a bound sitemap Category, a
 * visibility flag, a creation time and its set of AdvItemImage links to images.
 */
using System;
using System.Collections.Generic;
using Iesi.Collections.Generic;

namespace OblaTro.Models.Entities.Module
{
    public class AdvItem
    {
        public virtual Guid ID { get; set; }
        public virtual string Title { get; set; }
        public virtual string Desc { get; set; }
        public virtual Sitemap.Category BindCategory { get; set; }
        public virtual ISet<AdvItemImage> AdvItemImages { get; set; }
        public virtual DateTime CreatedDate { get; set; }
        public virtual bool Visible { get; set; }
    }
}
