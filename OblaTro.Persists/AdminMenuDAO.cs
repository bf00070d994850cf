/*
 * Queries AdminMenu entities through the session of the unit of work passed to the base class,
 * filtering either by admin section and role or by action name.
 */
using System.Collections.Generic;
using OblaTro.Models.Entities.Admin;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using NHibernate;

namespace OblaTro.Persists
{
    public class AdminMenuDAO : GenericNHibernateDAO<AdminMenu,int>, IAdminMenuDAO
    {
        public AdminMenuDAO(IUnitOfWork IUnitOfWork) : base(IUnitOfWork) { }

        public IList<AdminMenu> ShowAdminMenus(AdminSection AdminSection,string Role)
        {
            // Role is wrapped in '%' on both sides, so it matches anywhere in AccessRoles: "Edit"
            // would also match "Admin,Editor". A null AdminSection throws before the query runs,
            // because its ID is read.
            return _IUnitOfWork.Session.CreateQuery("select from AdminMenu m where m.AdminSection.ID =:AdminSection and AccessRoles like :Role order by SortOrder asc")
                    .SetInt32("AdminSection", AdminSection.ID)
                    .SetString("Role",'%'+ Role +'%')
                    .List<AdminMenu>();
        }

        public IList<AdminMenu> ShowAdminMenus(string ActionName)
        {
            return _IUnitOfWork.Session.CreateQuery("select from AdminMenu a where a.ActionName =:ActionName")
                    .SetString("ActionName",ActionName)
                    .List<AdminMenu>();
        }
    }
}
