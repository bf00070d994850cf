/*
 * Gives int-keyed ContentGroup entities the inherited generic lookups and saves over the
 * unit-of-work session.
 */
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class ContentGroupDAOImpl : GenericNHibernateDAO<ContentGroup, int>, ContentGroupDAO
    {
        public ContentGroupDAOImpl(IUnitOfWork IUnitOfWork) : base(IUnitOfWork) { }
    }
}
