/*
 * Exposes content storage as a service by forwarding each call to a content DAO or a
 * multi-language DAO, both supplied through the constructor. Ordering, lookup and persistence
 * rules live in those DAOs.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using OblaTro.Models.Interface.ServiceInterface;

namespace OblaTro.Services
{
    public class ContentManager : IContentManager
    {
        private IContentDAO contentDAO;
        private IMultipleLangDAO multipleLangDAO;

        public ContentManager(
            IContentDAO ContentDAO,
            IMultipleLangDAO MultipleLangDAO)
        {
            this.contentDAO = ContentDAO;
            this.multipleLangDAO = MultipleLangDAO;
        }

        public IList<Content> LoadContents()
        {
            return contentDAO.FindAllOrderBy("CreatedDate", false);
        }

        public IList<Content> LoadContents(Category Category)
        {
            // Reads every content in the same CreatedDate order as the parameterless overload,
            // then filters in memory by category ID. The order is kept, and the whole set is
            // loaded on each call.
            return contentDAO.FindAllOrderBy("CreatedDate", false).Where(c => c.Page.Category.CatID == Category.CatID).ToList();
        }

        public Content LoadContent(Guid ContentGUID)
        {
            return contentDAO.FindById(ContentGUID);
        }

        public void AddContent(Content Content)
        {
            contentDAO.MakePersistent(Content);
        }

        public void DeleteContent(Guid ContentGUID)
        {
            // Loads the entity by GUID first, so the DAO receives an object rather than an
            // identifier.
            contentDAO.MakeTransient(LoadContent(ContentGUID));
        }

        public void UpdateContent(Content Content)
        {
            contentDAO.UpdatePersistent(Content);
        }

        public IList<Category> LoadContentCategories()
        {
            return contentDAO.FindAllContentCategories();
        }

        /// <summary>
        /// Saves the content before its language entries, stamping each entry with the local time
        /// just before it is stored. MultipleLangs must be non-null; an empty list saves only the
        /// content.
        /// </summary>
        public void AddContent(Content Content, IList<MultipleLang> MultipleLangs)
        {
            Content = contentDAO.MakePersistent(Content);
            foreach (MultipleLang ml in MultipleLangs)
            {
                ml.CreatedDate = DateTime.Now;
                multipleLangDAO.MakePersistent(ml);
            }
        }
    }
}
