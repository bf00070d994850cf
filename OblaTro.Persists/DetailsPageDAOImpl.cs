/*
 * Gives Guid-keyed DetailsPage entities the inherited generic lookups and saves over the
 * unit-of-work session, adding nothing.
 */
using System;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class DetailsPageDAOImpl : GenericNHibernateDAO<DetailsPage,Guid>, DetailsPageDAO
    {
        public DetailsPageDAOImpl(IUnitOfWork IUnitOfWork) : base(IUnitOfWork) { }
    }
}
