/*
 * Renders a CMS page by name, using the configured homepage name when none is given. It loads the
 * page through the base controller, runs its modules into ViewData, groups them by container and
 * renders the template's view path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Web.Mvc;
using System.Web.Security;
using CMSWebUI.Helpers;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Entities.Module;
using OblaTro.Util;

namespace CMSWebUI.Areas.CMS.Controllers
{
    public class HomeController : CMSController
    {
        public ActionResult Index(string Name)
        {
            try
            {
                if (string.IsNullOrEmpty(Name)) Name = Util.LoadSiteConfigValue("HomepageName");

                Page page = LoadPage(Name);

                IList<PageModule> pageModules = LoadPageModules(page);

                this.ViewData["PageModules"] = pageModules;

                // Runs after LoadPageModules because the template view reads both the module list
                // and this container grouping.
                FillPageModulesIntoPageTemplate(page.PageTemplate);

                return View(page.PageTemplate.TemplateViewPath);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
    }
}
