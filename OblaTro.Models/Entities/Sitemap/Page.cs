/*
 * Models sitemap pages and their ordering. Page holds a title, template, roles, meta info,
 * external-link data, visibility and active flags, a Category and a SortOrder. PageComparer sorts
 * pages by ascending SortOrder and places nulls last.
 */
using System;
using System.Collections.Generic;

namespace OblaTro.Models.Entities.Sitemap
{
    public class Page
    {
        public virtual Guid PageGUID { get; set; }
        public virtual string Title { get; set; }
        public virtual PageTemplate PageTemplate { get; set; }
        public virtual string AuthorizedRoles { get; set; }
        public virtual string MetaInfo { get; set; }
        public virtual bool IsExternalLink { get; set; }
        public virtual string ExternalLink { get; set; }
        public virtual DateTime CreatedDate { get; set; }
        public virtual bool Visible { get; set; }
        public virtual bool Active { get; set; }
        public virtual Category Category { get; set; }
        public virtual int SortOrder { get; set; }

        public Page() { }

        /// <summary>
        /// Always returns false for a Page; because it is virtual, a derived page type can override
        /// it.
        /// </summary>
        public virtual bool IsDetailsPage()
        {
            return false;
        }

        public Page(Guid PageGUID)
        {
            this.PageGUID = PageGUID;
        }

        public Page(Guid PageGUID, string Title, int TemplateID, string AuthorizedRoles,
            DateTime CreatedDate, Category Category, bool Visible, bool Active)
        {
            this.PageGUID = PageGUID;
            this.Title = Title;
            // Builds a PageTemplate carrying only TemplateID, a reference by key whose other
            // fields stay empty rather than a loaded template.
            this.PageTemplate = new PageTemplate() { TemplateID = TemplateID };
            this.AuthorizedRoles = AuthorizedRoles;
            this.CreatedDate = CreatedDate;
            this.Category = Category;
            this.Visible = Visible;
            this.Active = Active;
        }

        /// <summary>
        /// Same as the previous constructor, but PageGUID is left as Guid.Empty.
        /// </summary>
        public Page(string Title, int TemplateID, string AuthorizedRoles,
            DateTime CreatedDate, Category Category, bool Visible, bool Active)
        {
            this.Title = Title;
            this.PageTemplate = new PageTemplate() { TemplateID = TemplateID };
            this.AuthorizedRoles = AuthorizedRoles;
            this.CreatedDate = CreatedDate;
            this.Category = Category;
            this.Visible = Visible;
            this.Active = Active;
        }
    }

    public class PageComparer : IComparer<Page>
    {
        public int Compare(Page x, Page y)
        {
            // Nulls sort after non-null pages. Equal SortOrder values tie, so their relative order
            // after sorting depends on the sort algorithm used.
            if (x == null && y == null)
                return 0;
            else if (x == null && y != null)
                return 1;
            else if (x != null && y == null)
                return -1;			
			
			return x.SortOrder.CompareTo(y.SortOrder);
        }
    }
}
