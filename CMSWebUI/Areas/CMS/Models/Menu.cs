using System.Collections.Generic;

namespace CMSWebUI.Areas.CMS.Models
{
    /// <summary>
    /// One entry of the public site's main menu, built from a category.
    /// </summary>
    public class Menu
    {
        public int MenuID { get; set; }
        public string MenuName { get; set; }
        public string MenuText { get; set; }
        public string MenuPath { get; set; }
        public bool IsCurrent { get; set; }
        public IList<Menu> SubMenus { get; set; }
    }
}
