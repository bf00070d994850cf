/*
 * Holds one admin menu link, with its action name, caption and URL, built on each request by
 * AdminBaseController for the admin navigation. IsCurrent asks WebUIHelper whether the entry's
 * inherited controller and action names match the current admin request, passing false where
 * AdminSection passes true.
 */
using System;
using CMSWebUI.Helpers;
using CMSWebUI.Models;

namespace CMSWebUI.Areas.Admin.Models
{
    public class AdminMenu : POBase
    {
        private String menuName;
        private String menuText;
        private String menuURL;

        public String MenuName
        {
            get { return this.menuName; }
            set { this.menuName = value; }
        }

        public String MenuText
        {
            get { return this.menuText; }
            set { this.menuText = value; }
        }

        public String MenuURL
        {
            get { return this.menuURL; }
            set { this.menuURL = value; }
        }

        public Boolean IsCurrent
        {
            get
            {
                return WebUIHelper.IsCurrentAdminAction(controllerName, actionName, false);
            }
        }

        public AdminMenu(String ControllerName, String ActionName) : base(ControllerName, ActionName) { }
    }
}
