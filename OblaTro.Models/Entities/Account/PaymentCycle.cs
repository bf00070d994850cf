/*
 * Payment cycles are numbered from 1: Daily 1, Weekly 2, Fortnightly 3, Monthly 4.
 */
namespace OblaTro.Models.Entities.Account
{
    public enum PaymentCycle
    {
        Daily = 1,
        Weekly,
        Fortnightly,
        Monthly
    }
}
