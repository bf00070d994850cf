/*
 * Charge calculation choices are numbered from 1: Calculate_by_item_number 1, Calculate_by_weight
 * 2, Calculate_by_price 3.
 */
namespace Lantera.Models.Entities.Module
{
    public enum ShippingChargeCalcMethod
    {
        Calculate_by_item_number = 1,
        Calculate_by_weight,
        Calculate_by_price
    }
}
