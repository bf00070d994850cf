/*
 * Records a container slot within a PageTemplate by its ContainerID, with its own integer key, a
 * note and a creation time.
 */
using System;
using Iesi.Collections.Generic;

namespace OblaTro.Models.Entities.Sitemap
{
    public class PageContainer
    {
        public virtual int PageContainerID { get; set; }
        public virtual Sitemap.PageTemplate PageTemplate { get; set; }
        public virtual int ContainerID { get; set; }
        public virtual string Note { get; set; }
        public virtual DateTime CreatedDate { get; set; }
    }
}
