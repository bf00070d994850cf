/*
 * Gives Guid-keyed GalleryImage entities the inherited generic lookups, saves and deletes over the
 * unit-of-work session.
 */
using OblaTro.Models.Entities.Module;
using System;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class GalleryImageDAO : GenericNHibernateDAO<GalleryImage, Guid>, IGalleryImageDAO
    {
        public GalleryImageDAO(IUnitOfWork unitOfWork) : base(unitOfWork)
        { }
    }
}
