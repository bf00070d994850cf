/*
 * Holds an image width and height under an integer key, along with the set of Images of that size.
 * The two-argument constructor sets only Width and Height, leaving ID and Images unset.
 */
using System.Collections.Generic;
using Iesi.Collections.Generic;

namespace OblaTro.Models.Entities.Item
{
    public class ImageSize
    {
        public virtual int ID { get; set; }
        public virtual int Width { get; set; }
        public virtual int Height { get; set; }
        public virtual ISet<Image> Images { get; set; }

        public ImageSize() { }

        public ImageSize(int Width, int Height)
        {
            this.Width = Width;
            this.Height = Height;
        }
    }
}
