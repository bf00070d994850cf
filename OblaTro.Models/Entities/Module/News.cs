using OblaTro.Models.Entities.Sitemap;
using System;

namespace OblaTro.Models.Entities.Module
{
    /// <summary>
    /// Every member is virtual because NHibernate overrides them in runtime proxy subclasses for
    /// lazy loading. A new public member added here should also be virtual, or NHibernate's proxy
    /// validation can reject the entity when the mapping is lazy.
    /// </summary>
    public class News : Content
    {
        /// <summary>
        /// News item number
        /// </summary>
        public virtual int NewsNum { get; set; }
        /// <summary>
        /// Short Description
        /// </summary>
        public virtual string ShortDesc { get; set; }
        /// <summary>
        /// Description
        /// </summary>
        public virtual string Description { get; set; }
        /// <summary>
        /// Sort Order
        /// </summary>
        public virtual int SortOrder { get; set; }
        /// <summary>
        /// Author
        /// </summary>
        public virtual string Author { get; set; }
        /// <summary>
        /// Category
        /// </summary>
        public virtual Category Category { get; set; }
        /// <summary>
        /// Display on HomePage
        /// </summary>
        public virtual bool DispOnHomepage { get; set; }
        /// <summary>
        /// Cover video path
        /// </summary>
        public virtual string CoverVideoPath { get; set; }
        /// <summary>
        /// Cover image
        /// </summary>
        public virtual Item.Image CoverImage { get; set; }
    }
}
