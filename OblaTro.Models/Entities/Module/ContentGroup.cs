/*
 * Groups content under a name and description, tied to a sitemap Category and ordered by
 * SortOrder, with an integer key.
 */
namespace OblaTro.Models.Entities.Module
{
    public class ContentGroup
    {
        public virtual int ContentGroupID { get; set; }
        public virtual string GroupName { get; set; }
        public virtual string GroupDesc { get; set; }
        public virtual Sitemap.Category Category { get; set; }
        public virtual int SortOrder { get; set; }

        public ContentGroup() { }
    }
}
