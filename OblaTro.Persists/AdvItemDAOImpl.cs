/*
 * Gives Guid-keyed AdvItem entities the inherited generic lookups and saves over the unit-of-work
 * session.
 */
using System;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class AdvItemDAOImpl : GenericNHibernateDAO<AdvItem, Guid>, AdvItemDAO
    {
        public AdvItemDAOImpl(IUnitOfWork IUnitOfWork) : base(IUnitOfWork) { }
    }
}
