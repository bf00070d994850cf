/*
 * Holds one admin navigation section: its caption, its URL and the menus under it, built on each
 * request by AdminBaseController for the current user's first role. IsCurrent asks WebUIHelper
 * whether the section matches the current admin action, passing true as the third argument where
 * AdminMenu passes false.
 */
using System;
using System.Collections.Generic;
using CMSWebUI.Helpers;
using CMSWebUI.Models;

namespace CMSWebUI.Areas.Admin.Models
{
    public class AdminSection : POBase
    {
        private String sectionName;
        private String sectionText;
        private String sectionURL;

        /// <summary>
        /// Null until it is assigned; AdminBaseController sets it on every section it builds,
        /// always to a list holding at least one menu.
        /// </summary>
        private IList<AdminMenu> adminMenus;


        
        public String SectionName
        {
            get { return this.sectionName; }
            set { this.sectionName = value; }
        }

        public String SectionText
        {
            get { return this.sectionText; }
            set { this.sectionText = value; }
        }

        public String SectionURL
        {
            get { return this.sectionURL; }
            set { this.sectionURL = value; }
        }

        public Boolean IsCurrent
        {
            get
            {
                return WebUIHelper.IsCurrentAdminAction(controllerName, actionName, true);
            }
        }

        public IList<AdminMenu> AdminMenus
        {
            get { return this.adminMenus; }
            set { this.adminMenus = value; }
        }

        public AdminSection(String ControllerName, String ActionName) : base(ControllerName, ActionName) { }
    }
}
