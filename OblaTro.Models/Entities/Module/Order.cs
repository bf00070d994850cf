/*
 * Models ordering and fulfilment. Order owns sets of OrderItem, Shipping and Payment rows and
 * links to a Customer and a PaymentOption, while ShippingChargeOption and PaymentOption describe
 * the choices on offer. Amounts are derived, not stored: each OrderItem computes its line amount
 * from unit price and quantity, and Order sums those into TotalAmount on every read. Shipping
 * charges and payments sit beside the order but are not added into TotalAmount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Iesi.Collections.Generic;

namespace OblaTro.Models.Entities.Module
{
    public class Order
    {
        public virtual Guid ID { get; set; }
        public virtual int OrderNum { get; set; }
        /// <summary>
        /// Recomputed on each read by summing AmountExclGST over every item, so it excludes GST and
        /// shipping; for example, lines of 12.50 and 3.00 give 15.50. An empty set gives 0.
        /// OrderItems must be assigned before this is read.
        /// </summary>
        public virtual decimal TotalAmount { get { return this.OrderItems.Sum(o => o.AmountExclGST); } }
        public virtual OrderStatus OrderStatus { get; set; }
        public virtual ISet<OrderItem> OrderItems { get; set; }
        public virtual ISet<Shipping> Shippings { get; set; }
        public virtual ISet<Payment> Payments { get; set; }
        public virtual PaymentStatus PaymentStatus { get; set; }
        public virtual PaymentOption PaymentOption { get; set; }
        public virtual Account.Customer Customer { get; set; }
        public virtual string Note { get; set; }
        public virtual DateTime CreatedDate { get; set; }
    }

    public class OrderItem
    {
        public virtual Guid ID { get; set; }
        public virtual Product Product { get; set; }
        public virtual Order Order { get; set; }
        public virtual decimal UnitPriceExclGST { get; set; }
        public virtual int Qty { get; set; }
        /// <summary>
        /// Multiplies unit price by quantity and rounds to 2 places using Decimal.Round's default
        /// round-half-to-even rule, so 3 × 0.335 = 1.005 becomes 1.00, not 1.01.
        /// </summary>
        public virtual decimal AmountExclGST { get { return Decimal.Round(this.UnitPriceExclGST * this.Qty, 2); } }
        public virtual DateTime CreatedDate { get; set; }
    }

    public class Shipping
    {
        public virtual Guid ID { get; set; }
        public virtual string TrackNum { get; set; }
        public virtual string TrackURL { get; set; }
        public virtual decimal ShippingCharge { get; set; }
        public virtual Order Order { get; set; }
        public virtual ShippingType ShippingType { get; set; }
        public virtual ShippingStatus ShippingStatus { get; set; }
        public virtual DateTime CreatedDate { get; set; }
    }

    public class ShippingChargeOption
    {
        public virtual Guid ID { get; set; }
        public virtual int ShippingOptionNum { get; set; }
        public virtual string OptionName { get; set; }
        public virtual decimal BaseCharge { get; set; }
        /// <summary>
        /// fix, weight, quantity, unit.
        /// </summary>        
        public virtual ShippingChargeCalcMethod ShippingChargeMethod { get; set; }
        public virtual decimal IncrementValue { get; set; }
        public virtual string Description { get; set; }
        public virtual DateTime CreatedDate { get; set; }
    }

    public class Payment
    {
        public virtual Guid ID { get; set; }
        public virtual int PaymentNum { get; set; }
        public virtual string RefNum { get; set; }  //Ref with Payment Provider.
        public virtual decimal Amount { get; set; }
        public virtual string Officer { get; set; }
        public virtual Order Order { get; set; }
        public virtual string Note { get; set; }
        public virtual DateTime CreatedDate { get; set; }
    }

    public class PaymentOption
    {
        public virtual Guid ID { get; set; }
        public virtual int OptionNum { get; set; }
        public virtual string OptionName { get; set; }
        /// <summary>
        /// This PaymentType is the same Module namespace type that Staff references.
        /// </summary>
        public virtual PaymentType PaymentType { get; set; }
        public virtual string Description { get; set; }
        public virtual int SortOrder { get; set; }
        public virtual DateTime CreatedDate { get; set; }
    }
}
