/*
 * Exposes image storage and image-size lookups as a service by forwarding each call to one of two
 * DAOs passed to the constructor. Images are keyed by GUID and sizes by integer ID.
 */
using System;
using System.Collections.Generic;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Entities.Item;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using OblaTro.Models.Interface.ServiceInterface;

namespace OblaTro.Services
{
    public class ImageManager : IImageManager
    {
        private ImageDAO imageDAO;
        private ImageSizeDAO imageSizeDAO;

        public ImageManager(
            ImageDAO ImageDAO,
            ImageSizeDAO ImageSizeDAO)
        {
            this.imageDAO = ImageDAO;
            this.imageSizeDAO = ImageSizeDAO;
        }

        public Image AddImage(Image Image)
        {
            return imageDAO.MakePersistent(Image);
        }

        public void DeleteImage(Guid ItemGUID)
        {
            // Fetches the image by GUID first, so the DAO removes the loaded entity.
            imageDAO.MakeTransient(LoadImage(ItemGUID));
        }

        public IList<Image> LoadImages()
        {
            // Makes the same CreatedDate ordering call as the content listing, with false as its
            // second argument.
            return imageDAO.FindAllOrderBy("CreatedDate", false);
        }

        public Image LoadImage(Guid ItemGUID)
        {
            return imageDAO.FindById(ItemGUID);
        }

        public IList<ImageSize> LoadImageSizes()
        {
            return imageSizeDAO.FindAll();
        }

        public ImageSize LoadImageSize(int ImageSizeID)
        {
            return imageSizeDAO.FindById(ImageSizeID);
        }
    }
}
