/*
 * Answers front-end read requests for categories, pages and page containers. Each call gets a
 * persister from PersistFactory by entity name, casts it to the matching DAO and hands the query
 * to it. The class keeps no fields, so calls can come in any order. Page lookups first resolve a
 * category by name and take the first match.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Lantera.Models.Entities.Sitemap;
using Lantera.Models.Interface.ServiceInterface;
using Lantera.Models.Interface.PersistInterface;

#endregion

namespace Lantera.Services
{
    public class FrontEndService : IFrontEndService
    {
        public Page LoadDefaultPage(string CatName)
        {
            // First find the category
            var categoryDAO = PersistFactory.GetPersister("Category") as CategoryDAO;
            var pageDAO = PersistFactory.GetPersister("Page") as PageDAO;
            var category = categoryDAO.FindCategoriesByName(CatName).FirstOrDefault();
            // When no category has this name, null is returned and the page DAO is never queried.
            if (category != null)
                return pageDAO.FindDefaultPage(category);
            return null;
        }

        public IList<PageContainer> LoadPageContainers(PageTemplate PageTemplate)
        {
            var pageContainerDAO = PersistFactory.GetPersister("PageContainer") as PageContainerDAO;
            return pageContainerDAO.FindPageContainers(PageTemplate);
        }

        public IList<Category> LoadTopLevelMenus()
        {
            var categoryDAO = PersistFactory.GetPersister("Category") as CategoryDAO;
            // Loads every category, then filters in memory to visible, active, level-1 entries
            // sorted by CatSortOrder.
            return categoryDAO.FindAll().Where(c => c.Visible && c.Active && c.Level == 1).OrderBy(c => c.CatSortOrder).ToList();
        }

        public Page LoadPage(string PageTitle, string CatName)
        {
            var pageDAO = PersistFactory.GetPersister("Page") as PageDAO;
            // First find the category 
            var categoryDAO = PersistFactory.GetPersister("Category") as CategoryDAO;
            var category = categoryDAO.FindCategoriesByName(CatName).FirstOrDefault();
            // Unlike LoadDefaultPage, an unmatched category name is passed on to FindPage as null.
            return pageDAO.FindPage(PageTitle, category);
        }

        public IList<Category> LoadCategories(int[] CatIDs)
        {
            var categoryDAO = PersistFactory.GetPersister("Category") as CategoryDAO;
            return categoryDAO.FindCategories(CatIDs);
        }

        public Category LoadCategory(int CatID)
        {
            var categoryDAO = PersistFactory.GetPersister("Category") as CategoryDAO;
            return categoryDAO.FindById(CatID); 
        }
    }
}
