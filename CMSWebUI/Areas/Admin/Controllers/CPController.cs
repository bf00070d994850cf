/*
 * Serves the admin control panel home page, behind the role checks that AdminBaseController
 * applies, and passes the site-statistics settings to its view.
 */
using System;
using System.Web;
using System.Web.Mvc;


using CMSWebUI.Areas.Admin.Models;
using CMSWebUI.Helpers;
using OblaTro.Util;


namespace CMSWebUI.Areas.Admin.Controllers
{
    public class CPController : AdminBaseController
    {
        

        public ActionResult Index()
        {
            // If the stored value still equals its own bracketed placeholder, no statistics site
            // was set up, so the view gets only the NoSiteStats flag.
            if (OblaTro.Util.Util.LoadSiteConfigValue("SiteStats_SiteID").Equals("[SiteStats_SiteID]"))
                ViewData["NoSiteStats"] = true;
            else
            {
                ViewData["SiteStats_SiteID"] = OblaTro.Util.Util.LoadSiteConfigValue("SiteStats_SiteID");
                ViewData["SiteStats_SiteKey"] = OblaTro.Util.Util.LoadSiteConfigValue("SiteStats_SiteKey");
            }

            return View();
        }

        public ActionResult Login()
        {
            return RedirectToAction("Index", "CP");
        }

    }
}
