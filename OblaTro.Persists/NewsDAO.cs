/*
 * Gives Guid-keyed News entities the inherited generic lookups, saves and deletes over the
 * unit-of-work session.
 */
using System;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;

using NHibernate;

namespace OblaTro.Persists
{
    public class NewsDAO : GenericNHibernateDAO<News, Guid>, INewsDAO
    {
        public NewsDAO(IUnitOfWork unitOfWork) : base(unitOfWork)
        { }

    }
}
