/*
 * Gives Guid-keyed Staff entities the inherited generic lookups and saves over the unit-of-work
 * session.
 */
using System;
using OblaTro.Models.Entities.Account;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class StaffDAOImpl : GenericNHibernateDAO<Staff, Guid>, StaffDAO
    {
        public StaffDAOImpl(IUnitOfWork IUnitOfWork) : base(IUnitOfWork) { }
    }
}
