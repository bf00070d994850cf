/*
 * Payment states are numbered from 1, Unpaid 1 through Refund 4, so zero matches no member.
 */
namespace Lantera.Models.Entities.Module
{
    public enum PaymentStatus
    {
        Unpaid = 1,
        Partly_Paid,
        Paid,
        Refund
    }
}
