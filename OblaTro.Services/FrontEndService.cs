/*
 * Serves pages, page containers and categories to the front end by getting a data-access object
 * from PersistFactory and passing each lookup to it. Page lookups first turn a category name into
 * a category. The class keeps no state, so each call asks the factory for its own persisters.
 */
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Interface.PersistInterface;
using OblaTro.Models.Interface.ServiceInterface;
using System.Collections.Generic;
using System.Linq;

namespace OblaTro.Services
{
    public class FrontEndService : IFrontEndService
    {
        #region IFrontEndService Members

        public Page LoadDefaultPage(string CatName)
        {
            // Each call gets new persister instances from the factory, and nothing is cached
            // between calls.
            CategoryDAO CategoryPersister = PersistFactory.GetPersister("Category") as CategoryDAO;
            PageDAO PagePersister = PersistFactory.GetPersister("Page") as PageDAO;

            // When several categories share this name, only the first one returned is used.
            Category Cat = CategoryPersister.FindCategoriesByName(CatName).FirstOrDefault();

            if (Cat != null)
            {
                return PagePersister.FindDefaultPage(Cat);
            }

            // Returns null when no category has the given name.
            return null;
        }
        public IList<PageContainer> LoadPageContainers(PageTemplate PageTemplate)
        {
            PageContainerDAO PageContainerPersister = PersistFactory.GetPersister("PageContainer") as PageContainerDAO;
            return PageContainerPersister.FindPageContainers(PageTemplate);
        }

        public IList<Category> LoadTopLevelMenus()
        {
            CategoryDAO CategoryPersister = PersistFactory.GetPersister("Category") as CategoryDAO;

            // All categories are loaded, then filtered in memory to visible, active, level-1
            // entries, sorted ascending by CatSortOrder. For example, levels 1, 2, 1 with sort
            // orders 5, 1, 2 give the two level-1 categories in the order 2, then 5.
            return CategoryPersister.FindAll().Where(c => c.Visible && c.Active && c.Level == 1).OrderBy(c => c.CatSortOrder).ToList();
        }

        public Page LoadPage(string PageTitle, string CatName)
        {
            PageDAO PagePersister = PersistFactory.GetPersister("Page") as PageDAO;
            CategoryDAO CategoryPersister = PersistFactory.GetPersister("Category") as CategoryDAO;

            Category Cat = CategoryPersister.FindCategoriesByName(CatName).FirstOrDefault();

            // Cat is null when no category matches the name, and it is passed to FindPage
            // unchanged.
            return PagePersister.FindPage(PageTitle, Cat);
        }


        public IList<Category> LoadCategories(int[] CatIDs)
        {
            CategoryDAO CategoryPersister = PersistFactory.GetPersister("Category") as CategoryDAO;
            return CategoryPersister.FindCategories(CatIDs);
        }

        public Category LoadCategory(int CatID)
        {
            CategoryDAO CategoryPersister = PersistFactory.GetPersister("Category") as CategoryDAO;
            return CategoryPersister.FindById(CatID);
        }

        #endregion
    }
}
