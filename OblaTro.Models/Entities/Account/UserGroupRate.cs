/*
 * Holds a role's price and points discounts as percent decimals, with the time they were last
 * updated. Role is the only identifying field.
 */
using System;

namespace OblaTro.Models.Entities.Account
{
    public class UserGroupRate
    {
        public virtual string Role { get; set; }
        public virtual decimal PriceDiscount { get; set; }  //Percent.
        public virtual decimal PointsDiscount { get; set; } //Percent.
        public virtual DateTime UpdatedTime { get; set; }
    }
}
