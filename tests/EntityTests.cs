/*
 * Checks entity rules that need no database: the ordering given by the comparers for pages, page
 * modules, gallery images and admin menus, and which pages report themselves as details pages.
 */
using System.Collections.Generic;
using System.Linq;
using OblaTro.Models.Entities.Admin;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Entities.Sitemap;
using Xunit;

namespace CMS.Tests
{
    public class EntityTests
    {
        [Fact]
        public void ComparersSortAscendingWithNullsLast()
        {
            // Nulls sort after every non-null entry: {3, null, 1} becomes {1, 3, null}.
            var pages = new List<Page> { new Page { SortOrder = 3 }, null, new Page { SortOrder = 1 } };
            pages.Sort(new PageComparer());
            Assert.Equal(new int?[] { 1, 3, null }, pages.Select(p => p?.SortOrder).ToArray());

            var modules = new List<PageModule> { null, new PageModule { ModuleSortOrder = 2 }, new PageModule { ModuleSortOrder = 0 } };
            modules.Sort(new PageModuleComparer());
            Assert.Equal(new int?[] { 0, 2, null }, modules.Select(m => m?.ModuleSortOrder).ToArray());

            // Equal sort orders compare as equal, so both 5s sit together ahead of the null, and
            // -1 comes first.
            var images = new List<AdvItemImage> { new AdvItemImage { SortOrder = 5 }, null, new AdvItemImage { SortOrder = 5 }, new AdvItemImage { SortOrder = -1 } };
            images.Sort(new AdvItemImageComparer());
            Assert.Equal(new int?[] { -1, 5, 5, null }, images.Select(i => i?.SortOrder).ToArray());
            // Two nulls compare as equal rather than throwing.
            Assert.Equal(0, new AdvItemImageComparer().Compare(null, null));
        }

        [Fact]
        public void AdminMenuComparerOrdersBySortOrder()
        {
            var comparer = new AdminMenuComparer();
            // The comparer returns exactly -1, 0 or 1 here, not just a negative or positive
            // number.
            Assert.Equal(-1, comparer.Compare(new AdminMenu { SortOrder = 1 }, new AdminMenu { SortOrder = 2 }));
            Assert.Equal(0, comparer.Compare(new AdminMenu { SortOrder = 2 }, new AdminMenu { SortOrder = 2 }));
            Assert.Equal(1, comparer.Compare(new AdminMenu { SortOrder = 3 }, new AdminMenu { SortOrder = 2 }));
        }

        [Fact]
        public void OnlyADetailsPageIsADetailsPage()
        {
            Assert.False(new Page().IsDetailsPage());
            // Declared as Page so IsDetailsPage is called through the base type, the way code
            // holding a plain Page would call it.
            Page details = new DetailsPage { PageDetailsFor = new Page() };
            Assert.True(details.IsDetailsPage());
        }
    }
}
