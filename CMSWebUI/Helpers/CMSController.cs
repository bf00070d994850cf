/*
 * Base for CMS page controllers that resolves the module, sitemap and page services from the
 * StructureMap container and builds the main menu into ViewData when constructed. An action then
 * calls LoadPage to turn a URL into a page or an item details page. It calls LoadPageModules to
 * run that page's modules into ViewData, then FillPageModulesIntoPageTemplate to group the
 * template's modules by container for the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.Security;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using CMSWebUI.Areas.CMS.Models;
using OblaTro.Models.Interface.ServiceInterface;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Entities.Module;
using StructureMap;
using OblaTro.Util;
using OblaTro.Models.Interface.WebUIInterface;

namespace CMSWebUI.Helpers
{
    [HandleError]
    public class CMSController : Controller, ICMSPage
    {
        protected IModuleService moduleService;
        private ISitemapManager sitemapManager;
        private IPageManager pageManager;

        public CMSController()
        {
            this.moduleService = ObjectFactory.GetInstance<IModuleService>();
            this.sitemapManager = ObjectFactory.GetInstance<ISitemapManager>();
            this.pageManager = ObjectFactory.GetInstance<IPageManager>();
            // Runs after the services are resolved because the menu is read through
            // sitemapManager, so every derived action starts with MainMenu already in ViewData.
            this.LoadEssentialModuleData();
        }

        /// <summary>
        /// Builds at most three menu levels, and deeper categories are not shown. SubMenus stays
        /// null for a category with no subcategories and is an empty list when all of them are
        /// filtered out.
        /// </summary>
        protected void LoadEssentialModuleData()
        {
            // Top-level categories are filtered on ShowInMainMenu only; the lower levels also
            // require Visible.
            IList<Category> top_level_cats =
                this.sitemapManager.LoadTopLevelCategories().Where(c => c.ShowInMainMenu).ToList();

            IList<Menu> menus = new List<Menu>();

            foreach (Category top_cat in top_level_cats)
            {
                Menu top_menu = new Menu()
                {
                    MenuID = top_cat.CatID,
                    MenuText = top_cat.Desc,
                    MenuName = top_cat.Name
                };
                
                top_menu.MenuPath = WebUIHelper.DispURL(top_cat.Name);
                top_menu.IsCurrent = WebUIHelper.IsCurrentCategory(top_cat.Name);
                
                if (top_cat.SubCats != null && top_cat.SubCats.Count > 0)
                {
                    top_menu.SubMenus = new List<Menu>();
                    foreach (Category sub_cat in top_cat.SubCats)
                    {
                        // Skips a child with its parent's ID, so a category listed among its own
                        // subcategories does not appear under itself.
                        if (sub_cat.CatID != top_cat.CatID && sub_cat.ShowInMainMenu && sub_cat.Visible)
                        {
                            Menu sub_menu = new Menu()
                                                {
                                                    MenuID = sub_cat.CatID,
                                                    MenuName = sub_cat.Name,
                                                    MenuText = sub_cat.Desc,
                                                    MenuPath = WebUIHelper.DispURL(sub_cat.Name)
                                                };

                            sub_menu.IsCurrent = WebUIHelper.IsCurrentCategory(sub_cat.Name);

                            if (sub_cat.SubCats != null && sub_cat.SubCats.Count > 0)
                            {
                                sub_menu.SubMenus=new List<Menu>();
                                
                                foreach (Category subsub_cat in sub_cat.SubCats)
                                {
                                    if (subsub_cat.CatID != sub_cat.CatID && subsub_cat.ShowInMainMenu && subsub_cat.Visible)
                                    {
                                        Menu subsub_menu = new Menu()
                                                            {
                                                                MenuID = subsub_cat.CatID,
                                                                MenuName = subsub_cat.Name,
                                                                MenuText = subsub_cat.Desc,
                                                                MenuPath = WebUIHelper.DispURL(subsub_cat.Name)
                                                            };

                                        subsub_menu.IsCurrent = WebUIHelper.IsCurrentCategory(subsub_cat.Name);

                                        sub_menu.SubMenus.Add(subsub_menu);
                                    }
                                }
                            }

                            top_menu.SubMenus.Add(sub_menu);
                        }
                    }
                }

                menus.Add(top_menu);
            }

            this.ViewData["MainMenu"] = menus;
        }
        
        #region ICMSPage Members

        /// <summary>
        /// Names the page by the last path segment; when that segment starts with four digits and a
        /// dash and has a parent segment, the parent names the page and the digits become a details
        /// page's item number. Returns null when no details page covers that category.
        /// </summary>
        public Page LoadPage(string URL)
        {
            if (string.IsNullOrEmpty(URL)) URL = Util.LoadSiteConfigValue("HomepageName");

            string pageNodeName = URL;
            // Example: "/news/sports/0042-goal/" gives three segments, "0042-goal" matches, so the
            // node is "sports" and ItemNum is 42; "/about" gives "about", and "/" gives no
            // segments and falls back to the homepage name.
            string[] URLElements = URL.Trim(new[] { '/' }).Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (URLElements.Length > 0)
            {
                string defaultURL = URLElements[0];
                if (URLElements.Length == 1)
                    pageNodeName = defaultURL;
                else
                    pageNodeName = URLElements[URLElements.Length - 1];

            }
            else
            {
                pageNodeName = "";
            }

            if (string.IsNullOrEmpty(pageNodeName)) pageNodeName = Util.LoadSiteConfigValue("HomepageName");

            string defaultNodeName = pageNodeName;
            //check if url is a detail page: the last url element starts with 4 digits followed by '-'
            Regex indicator = new Regex(@"^\d{4}-.*");
            bool isDetailPage = false;
            if (indicator.IsMatch(defaultNodeName))
            {
                // A lone "0042-goal" still matches but has no parent segment, so it loads as an
                // ordinary page of that name.
                if (URLElements.Length > 1)
                {
                    pageNodeName = URLElements[URLElements.Length - 2];
                    isDetailPage = true;
                }
            }
            Page defaultPage = this.pageManager.LoadDefaultPage(pageNodeName);

            if (isDetailPage)
            {
                IList<DetailsPage> detailPages = this.pageManager.LoadDetailsPages();
                
                // Node is split on dots and the first details page whose target category ID is one
                // of the parts wins, so node "1.5.12" matches a details page for category 1, 5 or
                // 12.
                DetailsPage detailsPage = detailPages.Where(p =>
                    defaultPage.Category.Node.Split(new[] { '.' }).Contains(p.PageDetailsFor.Category.CatID.ToString())).FirstOrDefault();
                // No details page for this category: the address names no item page.
                if (detailsPage == null) return null;
                // The regex guarantees four digits, so the value is 0 to 9999; "0042" becomes 42.
                detailsPage.ItemNum = Convert.ToInt32(defaultNodeName.Substring(0, 4));
                return detailsPage;
            }
            else
                return defaultPage;
        }

        /// <summary>
        /// Returns null for a null page. The returned list holds every template module, including
        /// those skipped for anonymous users.
        /// </summary>
        public IList<PageModule> LoadPageModules(Page Page)
        {
            if (Page != null)
            {
                this.ViewData["Page"] = Page;

                ISet<PageModule> pageModules = Page.PageTemplate.PageModules;

                // ItemNum goes in first and is kept over a query key of the same name.
                IDictionary<string, string> launchFormKeys = new Dictionary<string, string>();

                //if it's a details page, ItemNum also loaded.
                if (Page.IsDetailsPage())
                    launchFormKeys.Add("ItemNum", ((DetailsPage)Page).ItemNum.ToString());
                
                foreach (string key in Request.QueryString.AllKeys)
                {
                    // A query part with no '=' has no key.
                    if (key != null && !launchFormKeys.ContainsKey(key)) launchFormKeys.Add(key, Request.QueryString[key]);
                }

                foreach (PageModule pageModule in pageModules)
                {
                    // Modules whose AuthorizeRoles contains "AuthorizedUser" are not run for
                    // anonymous users, so their ViewData entries stay unset.
                    if (pageModule.Module.AuthorizeRoles.Contains("AuthorizedUser") && !User.Identity.IsAuthenticated)
                    {
                        continue;
                    }
                    
                    IDictionary<string, object> moduleContents = moduleService.LoadModuleData(pageModule, Page, Request.Url.AbsolutePath, launchFormKeys) as IDictionary<string, object>;

                    // All modules write into the same ViewData, so a later module's key overwrites
                    // an earlier one's.
                    foreach (string key in moduleContents.Keys)
                    {
                        this.ViewData[key] = moduleContents[key];
                    }
                }

                return pageModules.ToList();
            }
            else
                return null;
        }

        /// <summary>
        /// Maps each container's ContainerID to the template modules whose container has the
        /// matching PageContainerID, with an empty list for a container with no modules.
        /// ContainerID must be unique among the template's containers or Add throws.
        /// </summary>
        public void FillPageModulesIntoPageTemplate(PageTemplate PageTemplate)
        {
            IList<PageContainer> pageContainers = pageManager.LoadPageContainers(PageTemplate);

            IDictionary<int, IList<PageModule>> pageContainerPageModules = new Dictionary<int, IList<PageModule>>();

            foreach (PageContainer PageContainer in pageContainers)
            {
                ISet<PageModule> pageModules = PageTemplate.PageModules;
                var pageModulesInPageContainer = pageModules.Where(pm => pm.PageContainer.PageContainerID == PageContainer.PageContainerID).ToList();

                pageContainerPageModules.Add(PageContainer.ContainerID, pageModulesInPageContainer);
            }

            this.ViewData["PageContainerDictionary"] = pageContainerPageModules;
        }

        #endregion
    }
}
