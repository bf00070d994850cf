/*
 * Links an advertisement to an image with a sort order. AdvItemImageComparer orders these links by
 * ascending SortOrder and places null entries last.
 */
using System;
using System.Collections.Generic;
using Iesi.Collections.Generic;

namespace OblaTro.Models.Entities.Module
{
    public class AdvItemImage
    {
        public virtual Guid ID { get; set; }
        public virtual AdvItem AdvItem { get; set; }
        public virtual Item.Image Image { get; set; }
        public virtual int SortOrder { get; set; }
    }

    public class AdvItemImageComparer : IComparer<AdvItemImage>
    {
        public int Compare(AdvItemImage x, AdvItemImage y)
        {
            // Nulls sort after non-null links: (null, link) gives 1 and (link, null) gives -1. Two
            // nulls tie.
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
