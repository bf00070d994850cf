/*
 * Adds, loads, updates and deletes news items through INewsDAO. Both list loaders read every item
 * ordered by CreatedDate through the DAO, and the page variant then filters that list in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OblaTro.Models.Interface.PersistInterface;
using OblaTro.Models.Interface.ServiceInterface;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Entities.Sitemap;

namespace OblaTro.Services
{
    public class NewsManager:INewsManager
    {
        private INewsDAO newsDAO;

        public NewsManager(INewsDAO NewsDAO)
        {
            newsDAO = NewsDAO;
        }
        public News AddNews(News News)
        {
            return newsDAO.MakePersistent(News);
        }

        public News LoadNews(Guid ID)
        {
            return newsDAO.FindById(ID);
        }

        public IList<News> LoadNewsList()
        {
            return newsDAO.FindAllOrderBy("CreatedDate", false);
        }
        public IList<News> LoadNewsList(Page page)
        {
            // The filter runs after the full load and keeps the CreatedDate order; an item matches
            // when its Page has the same PageGUID as the given page.
            return newsDAO.FindAllOrderBy("CreatedDate", false).Where(n => n.Page.PageGUID == page.PageGUID).ToList();
        }
        public void UpdateNews(News News)
        {
            newsDAO.UpdatePersistent(News);
        }
        
        public void DeleteNews(Guid ID)
        {
            newsDAO.MakeTransient(LoadNews(ID));

        }
    }
}
