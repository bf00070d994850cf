/*
 * Registers the CMS area route CMS/{controller}/{action}/{id}, where action defaults to Index and
 * id may be left out, so /CMS/News runs the Index action of the News controller.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace CMSWebUI.Areas.CMS
{
    public class CMSAreaRegistration : AreaRegistration 
    {
        public override string AreaName
        {
            get { return "CMS"; }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute(
                "CMS_default",
                "CMS/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
            
        }
    }
}
