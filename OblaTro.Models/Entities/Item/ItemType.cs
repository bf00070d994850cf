/*
 * Classifies items by an integer ID and a description, and keeps the set of Items of that type.
 * One constructor sets only the ID, for a reference; the other sets only the description.
 */
using System.Collections.Generic;
using Iesi.Collections.Generic;

namespace OblaTro.Models.Entities.Item
{
    public class ItemType
    {
        public virtual int ItemTypeID { get; set; }
        public virtual string TypeDesc { get; set; }
        public virtual ISet<Item> Items { get; set; }

        public ItemType() { }

        public ItemType(int ItemTypeID)
        {
            this.ItemTypeID = ItemTypeID;
        }

        public ItemType(string TypeDesc)
        {
            this.TypeDesc = TypeDesc;
        }
    }
}
