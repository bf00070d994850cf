/*
 * Listing kinds are numbered from 1, so Premium is 2 and zero matches no member.
 */
namespace Lantera.Models.Entities.Module
{
    public enum ListingType
    {
        Free = 1,
        Premium
    }
}
