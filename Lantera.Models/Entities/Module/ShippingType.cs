/*
 * Shipping kinds are numbered from 1: Email 1, Parcel_Delivery 2, Pick_Up 3.
 */
namespace Lantera.Models.Entities.Module
{
    public enum ShippingType
    {
        Email = 1,
        Parcel_Delivery,
        Pick_Up
    }
}
