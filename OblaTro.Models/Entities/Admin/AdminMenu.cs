/*
 * Defines admin menu entries and their ordering. AdminMenu holds a name, access roles, an action
 * name and a sort order, and points to its AdminSection. AdminMenuComparer ranks menus by
 * ascending SortOrder.
 */
using System.Collections.Generic;
using Iesi.Collections.Generic;

namespace OblaTro.Models.Entities.Admin
{
    public class AdminMenu
    {
        public virtual int AdminMenuID { get; set; }
        public virtual string Name { get; set; }
        /// <summary>
        /// To specify which roles are authorized to access this menu
        /// </summary>
        public virtual string AccessRoles { get; set; }
        public virtual string ActionName { get; set; }
        public virtual int SortOrder { get; set; }
        public virtual AdminSection AdminSection { get; set; }
    }

    public class AdminMenuComparer : IComparer<AdminMenu>
    {
        /// <summary>
        /// Returns -1, 0 or 1 from SortOrder alone; for example, 2 against 5 gives -1. Menus with
        /// equal SortOrder tie. Both arguments must be non-null because their SortOrder values are
        /// read directly.
        /// </summary>
        public int Compare(AdminMenu x, AdminMenu y)
        {
            if (x.SortOrder < y.SortOrder)
                return -1;
            else if (x.SortOrder == y.SortOrder)
                return 0;
            else
                return 1;
        }
    }
}
