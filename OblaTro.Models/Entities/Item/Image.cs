/*
 * Describes an image item: Image extends Item with a title, alt text, path and ImageSize. Its full
 * constructor fills both its own fields and the inherited FileName, CreatedDate and ItemType,
 * leaving ItemGUID at its default.
 */
using System;

namespace OblaTro.Models.Entities.Item
{
    public class Image : Item
    {
        public virtual string Title { get; set; }
        public virtual string Alt { get; set; }
        public virtual string Path { get; set; }
        public virtual ImageSize ImageSize { get; set; }

        public Image() { }

        public Image(string Title, string FileName, string Alt, string Path, DateTime CreatedDate, ItemType ItemType, ImageSize ImageSize)
        {
            this.Title = Title;
            this.FileName = FileName;
            this.Alt = Alt;
            this.Path = Path;
            this.CreatedDate = CreatedDate;
            this.ItemType = ItemType;
            this.ImageSize = ImageSize;
        }
    }
}
