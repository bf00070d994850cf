/*
 * Job kinds are numbered from 1: Full_Time 1, Part_Time 2, Contract 3.
 */
namespace OblaTro.Models.Entities.Account
{
    public enum JobType
    {
        Full_Time = 1,
        Part_Time,
        Contract
    }
}
