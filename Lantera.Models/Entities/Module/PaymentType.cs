/*
 * Payment methods are numbered from 1, Credit_Card 1 through Other 6, so zero matches no member.
 */
namespace Lantera.Models.Entities.Module
{
    public enum PaymentType
    {
        Credit_Card = 1,
        Cheque,
        Cash,
        Bank_Transfer,
        Terms,
        Other
    }
}
