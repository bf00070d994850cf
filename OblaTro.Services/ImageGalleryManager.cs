/*
 * Manages image galleries and the images inside them through two separate data-access objects, one
 * per entity type. Each type gets load, list, add, update and delete calls that pass straight
 * through to its own object. The one call that ties them together lists a gallery's images by
 * matching each image's gallery GUID. Deleting a gallery here does not touch its images, which are
 * removed one by one through the image delete call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface.ServiceInterface;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Services
{
    public class ImageGalleryManager : IImageGalleryManager
    {
        /// <summary>
        /// Store for galleries; images live in the separate store below.
        /// </summary>
        private IImageGalleryDAO imageGalleryDAO;
        private IGalleryImageDAO galleryImageDAO;

        public ImageGalleryManager(IImageGalleryDAO ImageGalleryDAO, IGalleryImageDAO GalleryImageDAO)
        {
            imageGalleryDAO = ImageGalleryDAO;
            galleryImageDAO = GalleryImageDAO;
        }

        public ImageGallery LoadImageGallery(Guid ID)
        {
            return imageGalleryDAO.FindById(ID);
            
        }

        public IList<ImageGallery> LoadImageGalleries() 
        {
            return imageGalleryDAO.FindAllOrderBy("CreatedDate", false);
        }

        public void UpdateImageGallery(ImageGallery ImageGallery) 
        {
            imageGalleryDAO.UpdatePersistent(ImageGallery);
        }

        public ImageGallery AddImageGallery(ImageGallery ImageGallery)
        {            
            return imageGalleryDAO.MakePersistent(ImageGallery);
        }

        public void DeleteImageGallery(Guid ID)
        {
            // Loads the gallery by its ID first, so MakeTransient receives that loaded object.
            imageGalleryDAO.MakeTransient(LoadImageGallery(ID));
        }

        public GalleryImage LoadGalleryImage(Guid ID)
        {
            return galleryImageDAO.FindById(ID);

        }

        public IList<GalleryImage> LoadGalleryImages(ImageGallery ImageGallery)
        {
            // Loads every image sorted on CreatedDate, then keeps those whose gallery has the same
            // ContentGUID as the given gallery. The match is on GUID, not object identity, so a
            // gallery object loaded separately still works; an image with no gallery makes this
            // throw.
            return galleryImageDAO.FindAllOrderBy("CreatedDate", false).Where(i => i.ImageGallery.ContentGUID == ImageGallery.ContentGUID).ToList<GalleryImage>();
        }

        public void UpdateGalleryImage(GalleryImage GalleryImage)
        {
            galleryImageDAO.UpdatePersistent(GalleryImage);
        }

        public GalleryImage AddGalleryImage(GalleryImage GalleryImage)
        {
            return galleryImageDAO.MakePersistent(GalleryImage);
        }

        public void DeleteGalleryImage(Guid ID)
        {
            // Same load-then-remove order as gallery deletion, keyed by the image's ID.
            galleryImageDAO.MakeTransient(LoadGalleryImage(ID));
        }

    }
}
