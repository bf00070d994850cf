/*
 * Describes a page template with layout and template view paths and the set of PageModules placed
 * on it. Page constructors refer to a template only by its TemplateID.
 */
using System;
using System.Collections.Generic;
using Iesi.Collections.Generic;

namespace OblaTro.Models.Entities.Sitemap
{
    public class PageTemplate
    {
        public virtual int TemplateID { get; set; }
        public virtual string Title { get; set; }
        public virtual string Description { get; set; }
        public virtual string LayoutViewPath { get; set; }
        public virtual string TemplateViewPath { get; set; }
        public virtual DateTime CreatedDate { get; set; }
        public virtual ISet<Module.PageModule> PageModules { get; set; }
    }
}
