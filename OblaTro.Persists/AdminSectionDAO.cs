/*
 * Gives int-keyed AdminSection entities the inherited generic NHibernate lookups and saves, with
 * no queries of its own.
 */
using OblaTro.Models.Entities.Admin;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class AdminSectionDAO : GenericNHibernateDAO<AdminSection,int>, IAdminSectionDAO
    {
        public AdminSectionDAO(IUnitOfWork IUnitOfWork) : base(IUnitOfWork) { }
    }
}
