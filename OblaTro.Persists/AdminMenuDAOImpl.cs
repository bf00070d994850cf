/*
 * Queries AdminMenu rows through the inherited NHibernate Session, either by section and role or
 * by action name.
 */
using System.Collections.Generic;
using OblaTro.Models.Entities.Admin;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class AdminMenuDAOImpl : GenericNHibernateDAO<AdminMenu, int>, OblaTro.Models.Interface.PersistInterface.AdminMenuDAO
    {
        public IList<AdminMenu> ShowAdminMenus(AdminSection AdminSection, string Role)
        {
            // The section is matched by entity identity, and Role is wrapped in % so it matches
            // anywhere in AccessRoles; for example, "Edit" matches "Admin,Editor". Results are
            // sorted by SortOrder ascending.
            return Session.CreateQuery("select from AdminMenu m where m.AdminSection =:AdminSection and AccessRoles like :Role order by SortOrder asc").SetEntity("AdminSection", AdminSection).SetString("Role", "%" + Role + "%").List<AdminMenu>();
        }
        public IList<AdminMenu> ShowAdminMenus(string ActionName)
        {
            return Session.CreateQuery("select from AdminMenu a where a.ActionName =:ActionName").SetString("ActionName", ActionName).List<AdminMenu>();
        }
    }
}
