/*
 * User groups are numbered from 1, so Premium is 2 and zero matches no member.
 */
namespace OblaTro.Models.Entities.Account
{
    public enum UserGroup
    {
        Free = 1,
        Premium
    }
}
