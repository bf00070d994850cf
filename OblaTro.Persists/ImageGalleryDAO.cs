/*
 * Gives Guid-keyed ImageGallery entities the inherited generic lookups, saves and deletes over the
 * unit-of-work session.
 */
using System;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class ImageGalleryDAO : GenericNHibernateDAO<ImageGallery,Guid>, IImageGalleryDAO
    {
         public ImageGalleryDAO(IUnitOfWork unitOfWork) : base(unitOfWork)
        {}

    }
}
