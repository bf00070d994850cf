/*
 * Gives Guid-keyed AdvItemImage entities the inherited generic lookups, saves and deletes over the
 * unit-of-work session.
 */
using System;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class AdvItemImageDAOImpl : GenericNHibernateDAO<AdvItemImage, Guid>, AdvItemImageDAO
    {
        public AdvItemImageDAOImpl(IUnitOfWork _IUnitOfWork)
            : base(_IUnitOfWork)
        { }
    }
}
