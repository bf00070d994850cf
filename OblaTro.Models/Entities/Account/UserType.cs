/*
 * User kinds are numbered from 1: Customer 1, System 2, Administrator 3, Staff 4.
 */
namespace OblaTro.Models.Entities.Account
{
    public enum UserType
    {
        Customer = 1,
        System,
        Administrator,
        Staff
    }
}
