/*
 * Gives Guid-keyed Image entities the inherited generic lookups and saves over the unit-of-work
 * session.
 */
using System;
using OblaTro.Models.Entities.Item;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class ImageDAOImpl : GenericNHibernateDAO<Image, Guid>, ImageDAO
    {
        public ImageDAOImpl(IUnitOfWork unitOfWork)
            : base(unitOfWork)
        { }
    }
}
