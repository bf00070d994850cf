using System;

namespace OblaTro.Models.Entities.Module
{
    /// <summary>
    /// One image of an image gallery, in the gallery's SortOrder.
    /// </summary>
    public class GalleryImage
    {
        public virtual Guid ID { get; set; }
        public virtual ImageGallery ImageGallery { get; set; }
        public virtual Item.Image Image { get; set; }
        public virtual string Title { get; set; }
        public virtual int SortOrder { get; set; }
        public virtual bool Visible { get; set; }
        public virtual DateTime CreatedDate { get; set; }
    }
}
