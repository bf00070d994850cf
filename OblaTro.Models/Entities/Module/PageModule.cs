/*
 * Places a Module on a page layout. PageModule ties a Module to a PageTemplate and a
 * PageContainer, with a sort order, visibility, index, config ID, title, CSS class and a set of
 * child PageModules. PageModuleComparer orders entries by ModuleSortOrder and places nulls last.
 * The page-based constructors keep only the page's template, so the PageModule attaches to the
 * template rather than to the Page.
 */
using System;
using System.Collections.Generic;
using Iesi.Collections.Generic;

namespace OblaTro.Models.Entities.Module
{
    public class PageModule
    {
        public virtual Guid PageModuleGUID { get; set; }
        public virtual Sitemap.PageTemplate PageTemplate { get; set; }
        public virtual Sitemap.PageContainer PageContainer { get; set; }
        public virtual Module Module { get; set; }
        public virtual int ModuleSortOrder { get; set; }
        public virtual bool Visible { get; set; }
        public virtual int ModuleIndex { get; set; }
        public virtual int ModuleConfigID { get; set; }
        public virtual string Title { get; set; }
        public virtual string Description { get; set; }
        public virtual ISet<PageModule> PageModules { get; set; }
        public virtual string CssClass { get; set; }

        public PageModule() { }

        public PageModule(Guid PageModuleGUID)
        {
            this.PageModuleGUID = PageModuleGUID;
        }

        public PageModule(Sitemap.Page page, Module module, int ModuleSortOrder,
            bool Visible, int ModuleIndex, int ModuleConfigID)
        {
            // The template is read from page, so page must be non-null. PageContainer, the key and
            // the title stay unset.
            this.PageTemplate = page.PageTemplate;
            this.Module = module;
            this.ModuleSortOrder = ModuleSortOrder;
            this.Visible = Visible;
            this.ModuleIndex = ModuleIndex;
            this.ModuleConfigID = ModuleConfigID;
        }

        public PageModule(Guid PageModuleGUID, Sitemap.Page Page, Module Module, int ModuleSortOrder, bool Visible)
        {
            this.PageModuleGUID = PageModuleGUID;
            this.PageTemplate = Page.PageTemplate;
            this.Module = Module;
            this.ModuleSortOrder = ModuleSortOrder;
            this.Visible = Visible;
        }
    }

    public class PageModuleComparer : IComparer<PageModule>
    {
        public int Compare(PageModule x, PageModule y)
        {
            // Two nulls tie, (null, x) returns 1 and (x, null) returns -1, so nulls sort after
            // everything else. Otherwise ModuleSortOrder decides, so 1 comes before 3.
            if (x == null && y == null)
                return 0;
            else if (x == null && y != null)
                return 1;
            else if (x != null && y == null)
                return -1;
            else
                return x.ModuleSortOrder.CompareTo(y.ModuleSortOrder);
        }
    }
}
