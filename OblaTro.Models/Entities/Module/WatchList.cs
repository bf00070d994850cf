using System;

namespace OblaTro.Models.Entities.Module
{
    /// <summary>
    /// Records that a customer is watching a product, and when.
    /// </summary>
    public class WatchList
    {
        public virtual Guid ID { get; set; }
        public virtual Account.Customer Customer { get; set; }
        public virtual Product Product { get; set; }
        public virtual DateTime CreatedDate { get; set; }
    }
}
