/*
 * Base record for stored files, keyed by a Guid, with a type, file name and creation time; Image
 * derives from it. The constructors set either only the key, or only the type, name and date.
 */
using System;

namespace OblaTro.Models.Entities.Item
{
    public class Item
    {
        public virtual Guid ItemGUID { get; set; }
        public virtual ItemType ItemType { get; set; }
        public virtual DateTime CreatedDate { get; set; }
        public virtual string FileName { get; set; }

        public Item() { }

        public Item(Guid ItemGUID)
        {
            this.ItemGUID = ItemGUID;
        }

        public Item(ItemType ItemType, string FileName, DateTime CreatedDate)
        {
            this.ItemType = ItemType;
            this.FileName = FileName;
            this.CreatedDate = CreatedDate;
        }
    }
}
