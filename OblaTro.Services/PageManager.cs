/*
 * Serves pages, page templates, the containers inside templates, details pages and the modules
 * placed in them, each through its own data-access object held from construction. Most calls pass
 * straight through. Lookups by title, category or module name load the whole set and filter it in
 * memory with LINQ. Adding a page also numbers its position within its category before saving.
 * Template-to-module links are read from page modules, which tie a module to a template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Entities.Module;

using OblaTro.Models.Interface.ServiceInterface;
using OblaTro.Models.Interface.PersistInterface;
using OblaTro.Models.Entities;

namespace OblaTro.Services
{
    public class PageManager : IPageManager
    {
        #region Private Instances

        /// <summary>
        /// Set only by the constructor, which stores what it receives without checks; a null here
        /// fails on the first call that uses it.
        /// </summary>
        private PageDAO pageDAO;
        private PageContainerDAO pageContainerDAO;
        private PageTemplateDAO pageTemplateDAO;
        private DetailsPageDAO detailsPageDAO;
        private IPageModuleDAO pageModuleDAO;
        #endregion

        #region Constructor

        public PageManager(PageDAO PageDAO, PageContainerDAO PageContainerDAO, PageTemplateDAO PageTemplateDAO,
            DetailsPageDAO DetailsPageDAO, IPageModuleDAO PageModuleDAO) 
        {
            pageDAO = PageDAO;
            pageContainerDAO = PageContainerDAO;
            pageTemplateDAO = PageTemplateDAO;
            detailsPageDAO = DetailsPageDAO;
            pageModuleDAO = PageModuleDAO;
        }

        #endregion

        #region Service Method Implementations

        public IList<Page> LoadPages()
        {
            // Orders all pages by their category's CatSortOrder; OrderBy is stable, so pages
            // within one category keep the order the DAO returned them in.
            return pageDAO.FindAll().OrderBy(p => p.Category.CatSortOrder).ToList();
        }

        public Page LoadDefaultPage(string CatName)
        {
            // Finds the page whose title and category name both equal CatName, ignoring case
            // through ToLower. For CatName "About", a page titled "about" in category "ABOUT"
            // matches; if none matches, FirstOrDefault returns null. A page with a null title or
            // category makes the filter throw.
            return pageDAO.FindAll().Where(c => c.Category.Name.ToLower().Equals(CatName.ToLower()) && c.Title.ToLower().Equals(CatName.ToLower())).FirstOrDefault();
        }

        public IList<Page> LoadPages(Category cat)
        {
            // Matches on category ID rather than name, so only the given category's CatID is read.
            return pageDAO.FindAll().Where(c => c.Category.CatID == cat.CatID).ToList();
        }

        public Page LoadPage(Guid PageGUID)
        {
            return pageDAO.FindById(PageGUID);
        }

        public Page LoadPage(string PageTitle, string CatName)
        {
            // Both title and category name must match ignoring case; with several matches the
            // first in DAO order is returned, and with none the result is null.
            return pageDAO.FindAll().Where(p => p.Title.ToLower().Equals(PageTitle.ToLower()) && p.Category.Name.ToLower().Equals(CatName.ToLower())).FirstOrDefault();
        }
             

        /// <summary>
        /// Add New Page and return the new page with GUID
        /// </summary>
        public Page AddPage(Page page)
        {

            // The new page goes last in its category: with 4 pages already in that category it
            // gets SortOrder 5. Gaps left by deletes or two concurrent adds can give repeated or
            // skipped numbers.
            // SortOrder is set before saving, so any value the caller put on the page is
            // overwritten.
            page.SortOrder = pageDAO.FindAll().Where(p => p.Category.CatID == page.Category.CatID).Count() + 1;

            return pageDAO.MakePersistent(page);      
        }

        public void UpdatePage(Page page)
        {         
            pageDAO.UpdatePersistent(page);
        }

        public void DeletePage(Page page)
        {       
            // Takes the page object itself, unlike the ID-based deletes elsewhere here, and does
            // not renumber SortOrder on the remaining pages.
            pageDAO.MakeTransient(page);
        }
       

        /// <summary>
        /// Retrieving PageContainer for a page template
        /// </summary>
        public IList<PageContainer> LoadPageContainers(PageTemplate PageTemplate)
        {
            // Loads all containers and keeps those whose template has the same TemplateID as the
            // one passed in.
            return pageContainerDAO.FindAll().Where(p => p.PageTemplate.TemplateID == PageTemplate.TemplateID).ToList<PageContainer>();
        }


        public IList<PageTemplate> LoadPageTemplates()
        {
            return pageTemplateDAO.FindAll();
        }

        

        public DetailsPage AddDetailsPage(DetailsPage DetailsPage)
        {
            return detailsPageDAO.MakePersistent(DetailsPage);
        }

        public IList<DetailsPage> LoadDetailsPages()
        {
            return detailsPageDAO.FindAll();
        }

        public DetailsPage LoadDetailsPage(Guid ID)
        {

            return detailsPageDAO.FindById(ID);
        }

        public void UpdateDetailsPage(DetailsPage DetailsPage)
        {
            detailsPageDAO.UpdatePersistent(DetailsPage);
        }

        public void DeleteDetailsPage(DetailsPage DetailsPage)
        {
            detailsPageDAO.MakeTransient(DetailsPage);
        }

        /// <summary>
        /// Find all page templates that contain Module name
        /// </summary>
        public IList<PageTemplate> LoadPageTemplates(string ModuleName)
        {
            // Compares each page module's ConfigName ordinally ignoring case, then takes its
            // template. Distinct drops repeats by PageTemplate's own equality, so two modules on
            // the same loaded template object give that template once.
            return pageModuleDAO.FindAll().Where(p => p.Module.ConfigName.Equals(ModuleName, StringComparison.OrdinalIgnoreCase)).
                Select(p => p.PageTemplate).Distinct().ToList<PageTemplate>();
                

        }

        public PageTemplate LoadPageTemplate(int TemplateID)
        {
            return pageTemplateDAO.FindById(TemplateID);
        }


        #region Page Container Methods

        public void DeletePageContainer(int PageContainerID)
        {
            
            // Fetches the container by its integer ID and passes the loaded object to
            // MakeTransient.
            pageContainerDAO.MakeTransient(pageContainerDAO.FindById(PageContainerID));
        }

        public PageContainer AddPageContainer(PageContainer PageContainer)
        {
            return pageContainerDAO.MakePersistent(PageContainer);
        }

        

        #endregion

        public void UpdatePageTemplate(PageTemplate PageTemplate)
        {
            pageTemplateDAO.UpdatePersistent(PageTemplate);
        }

        public PageTemplate AddPageTemplate(PageTemplate PageTemplate)
        {
            return pageTemplateDAO.MakePersistent(PageTemplate);
        }


        public void DeletePageTemplate(PageTemplate PageTemplate)
        {
            pageTemplateDAO.MakeTransient(PageTemplate);
        }

        public PageModule AddPageModule(PageModule PageModule)
        {
            return pageModuleDAO.MakePersistent(PageModule);
        }

        public void UpdatePageModule(PageModule PageModule)
        {
            pageModuleDAO.UpdatePersistent(PageModule);
        }

        public void DeletePageModule(Guid ID)
        {
            // Looks the page module up through LoadPageModule, so deletion uses the same GUID
            // lookup as a plain load.
            pageModuleDAO.MakeTransient(LoadPageModule(ID));
        }

        public PageModule LoadPageModule(Guid ID)
        {
            return pageModuleDAO.FindById(ID);
        }

        public IList<PageModule> LoadPageModules()
        {
            return pageModuleDAO.FindAll();
        }

        public PageContainer LoadPageContainer(int PageContainerID)
        {
            return pageContainerDAO.FindById(PageContainerID);
        }

        
        public IList<PageModule> LoadPageModules(PageTemplate PageTemplate, PageContainer PageContainer)
        {
            // Filtering by template and container is left entirely to the DAO's FindBy.
            return pageModuleDAO.FindBy(PageTemplate, PageContainer);
        }

        #endregion
    }
}
