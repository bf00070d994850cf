/*
 * A content entry keyed by Guid, with a title, body, creation time, visibility flag, and links to
 * a sitemap Page and a ContentGroup. The constructors build an empty object, a key-only reference,
 * or a new entry from title, body, date and visibility with no key or links set.
 */
using System;

namespace OblaTro.Models.Entities.Module
{
    public class Content
    {
        public virtual Guid ContentGUID { get; set; }
        public virtual string Title { get; set; }
        public virtual string Body { get; set; }
        public virtual DateTime CreatedDate { get; set; }
        public virtual bool Visible { get; set; }
        public virtual Sitemap.Page Page { get; set; }
        public virtual ContentGroup ContentGroup { get; set; }

        public Content() { }

        public Content(Guid ContentGUID)
        {
            this.ContentGUID = ContentGUID;
        }

        public Content(string Title, string Body, DateTime CreatedDate, bool Visible)
        {
            this.Title = Title;
            this.Body = Body;
            this.CreatedDate = CreatedDate;
            this.Visible = Visible;
        }
    }
}
