/*
 * Order states are numbered from 1, New_Order 1 through Cancelled 4, so zero matches no member.
 */
namespace Lantera.Models.Entities.Module
{
    public enum OrderStatus
    {
        New_Order = 1,
        Pending,
        Processed,
        Cancelled
    }
}
