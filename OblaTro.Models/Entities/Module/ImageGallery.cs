namespace OblaTro.Models.Entities.Module
{
    /// <summary>
    /// A gallery of images, shown as a kind of content.
    /// </summary>
    public class ImageGallery : Content
    {
        public virtual Item.Image CoverImage { get; set; }
    }
}
