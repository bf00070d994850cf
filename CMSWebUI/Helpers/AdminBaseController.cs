/*
 * Base class for the admin controllers. It requires a signed-in user whose role appears in the
 * AdminAccessRoles setting. For such users it fills ViewData with the signed-in user, the language
 * options, and the navigation sections and menus that the user's first role may see. The
 * constructor copies every site setting into ViewData. OnAuthorization sends anyone not signed in
 * to the AdminLoginURL setting. A signed-in user without an admin role who asks for a path in the
 * admin area is sent there too, with a ReturnUrl.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Web.Hosting;

using StructureMap;
using CMS;

using OblaTro.Util;
using CMSWebUI.Areas.Admin.Models;
using OblaTro.Models.Entities.Admin;
using OblaTro.Models.Interface.WebUIInterface;
using OblaTro.Models.Interface.ServiceInterface;

namespace CMSWebUI.Helpers
{
    [Authorize]
    [HandleError]
    public class AdminBaseController : Controller
    {
        public IAdminService adminService;

        public AdminBaseController()
        {
            adminService = ObjectFactory.GetInstance<IAdminService>();

            var systemConfigList = MvcApplication.SiteConfigList;

            // Each setting key gets a prefix, so SiteName becomes SiteConfig_SiteName in ViewData.
            foreach (var systemConfig in systemConfigList)
            {
                ViewData.Add("SiteConfig_" + systemConfig.Key, systemConfig.Value);
            }
        }

        private void LoadAdminCoreViewData()
        {

            ViewData["AdminUser"] = Membership.GetUser(HttpContext.User.Identity.Name);
            ViewData["SiteName"] = MvcApplication.SiteConfigList["SiteName"];
            // The hidden field that the admin's delete forms post back with its anti-forgery cookie.
            ViewData["AntiForgeryToken"] = System.Web.Helpers.AntiForgery.GetHtml();


            var multipleLangEnabled = OblaTro.Util.Util.LoadSiteConfigValue("EnableMultipleLang").Equals("1");
            ViewData["MultipleLangEnabled"] = multipleLangEnabled;
            if (multipleLangEnabled)
            {
                // MultipleLangList holds comma-separated display:system pairs, so
                // English:en,French:fr maps English to en and French to fr. An entry with no colon
                // maps to an empty string, and a repeated display name makes Add throw.
                string[] multipleLangList = OblaTro.Util.Util.LoadSiteConfigValue("MultipleLangList").Split(',');
                IDictionary<string, string> supportedLang = new Dictionary<string, string>();
                foreach (string lang in multipleLangList)
                {
                    string displayName = lang.Split(':')[0], systemName = lang.Split(':').Length>1? lang.Split(':')[1]:string.Empty ;
                    supportedLang.Add(displayName, systemName);
                }
                ViewData["MultipleLangList"] = supportedLang;
            }

            // Only the user's first role decides which sections and menus appear. This method runs
            // only after the user matched an access role, so the roles array is not empty here.
            IList<OblaTro.Models.Entities.Admin.AdminSection> adminSectionList = adminService.ShowAdminSections(Roles.GetRolesForUser()[0]);

            IList<Areas.Admin.Models.AdminSection> adminSections = new List<Areas.Admin.Models.AdminSection>();

            foreach (var adminSection in adminSectionList)
            {
                String roleName = Roles.GetRolesForUser()[0];
                IList<OblaTro.Models.Entities.Admin.AdminMenu> adminMenus = adminService.ShowAdminMenus(adminSection, roleName);

                // Sections that have no menus for this role are left out of the navigation.
                if (adminMenus.Count > 0)
                {
                    // The section's ActionName is passed as both the controller name and the
                    // action name.
                    Areas.Admin.Models.AdminSection _adminSection = new Areas.Admin.Models.AdminSection(adminSection.ActionName, adminSection.ActionName);
                    _adminSection.SectionName = adminSection.Name;
                    _adminSection.SectionText = adminSection.Desc;

                    // The URLs keep the first path segment of the current request. On /Admin/CP, a
                    // section named Pages links to /Admin/Pages and its menu Edit links to
                    // /Admin/Pages/Edit.
                    _adminSection.SectionURL = "/" + Request.Url.AbsolutePath.Split(new String[] { "/" }, StringSplitOptions.RemoveEmptyEntries)[0] + "/" + adminSection.ActionName;

                    IList<Areas.Admin.Models.AdminMenu> _adminMenus = new List<Areas.Admin.Models.AdminMenu>();
                    foreach (var adminMenu in adminMenus)
                    {
                        Areas.Admin.Models.AdminMenu _adminMenu = new Areas.Admin.Models.AdminMenu(adminMenu.AdminSection.ActionName, adminMenu.ActionName);
                        _adminMenu.MenuName = adminMenu.ActionName;
                        _adminMenu.MenuText = adminMenu.Name;
                        _adminMenu.MenuURL = "/" + Request.Url.AbsolutePath.Split(new String[] { "/" }, StringSplitOptions.RemoveEmptyEntries)[0] + "/" + adminSection.ActionName + "/" + adminMenu.ActionName;

                        _adminMenus.Add(_adminMenu);
                    }
                    _adminSection.AdminMenus = _adminMenus;

                    adminSections.Add(_adminSection);
                }

                // This is set inside the loop, so when the service returns no sections the key is
                // never set.
                ViewData["AdminSections"] = adminSections;
            }
        }

        protected override void OnAuthorization(AuthorizationContext filterContext)
        {

            base.OnAuthorization(filterContext);
            if (base.User.Identity.IsAuthenticated)
            {
                // Entries are not trimmed, so a setting of Root, Staff checks for a role named "
                // Staff" with its leading space.
                String[] roles = OblaTro.Util.Util.LoadSiteConfigValue("AdminAccessRoles").Split(',');

                Boolean hasRole = false;

                foreach (var role in roles)
                {
                    if (base.User.IsInRole(role))
                    {
                        hasRole = true;
                        // The admin view data is loaded once, for the first role that matches.
                        LoadAdminCoreViewData();
                        break;
                    }
                }

                var currentRequestArea = filterContext.RequestContext.HttpContext.Request.Url.AbsolutePath.Split(new String[] { "/" }, StringSplitOptions.RemoveEmptyEntries);

                String areaName = "" ;
                if (currentRequestArea.Length > 0)
                    areaName = currentRequestArea[0];

                // A signed-in user without an admin role is redirected only when the first path
                // segment equals AdminAreaName; on other paths the request goes on. For
                // /Admin/CP?x=1 the ReturnUrl is the URL-encoded /Admin/CP?x=1.
                if (areaName == OblaTro.Util.Util.LoadSiteConfigValue("AdminAreaName") && !hasRole)
                    filterContext.Result = Redirect(OblaTro.Util.Util.LoadSiteConfigValue("AdminLoginURL") + "/?ReturnUrl=" + HttpUtility.UrlEncode(filterContext.RequestContext.HttpContext.Request.Url.PathAndQuery));
            }
            else
            {
                //不是用戶登錄狀態
                filterContext.Result = Redirect(OblaTro.Util.Util.LoadSiteConfigValue("AdminLoginURL"));
                
            }

        }
    }
}
