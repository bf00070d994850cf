/*
 * Shipping states are numbered from 1, In_Wharehouse 1 through Returned 5, so zero matches no
 * member.
 */
namespace Lantera.Models.Entities.Module
{
    public enum ShippingStatus
    {
        In_Wharehouse = 1,
        Pending,
        On_The_Way,
        Arrived,
        Returned
    }
}
