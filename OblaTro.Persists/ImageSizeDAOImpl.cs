/*
 * Gives int-keyed ImageSize entities the inherited generic lookups and saves over the unit-of-work
 * session.
 */
using OblaTro.Models.Entities.Item;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class ImageSizeDAOImpl : GenericNHibernateDAO<ImageSize,int>,ImageSizeDAO
    {
        public ImageSizeDAOImpl(IUnitOfWork IUnitOfWork) : base(IUnitOfWork) { }
    }
}
