/*
 * Passes download records between callers and the download data-access object. Adds, updates and
 * deletes go straight to that object, and reads return one download by GUID, every download sorted
 * on CreatedDate, or those under one category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Interface.ServiceInterface;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Services
{
    public class DownloadManager : IDownloadManager
    {
        private IDownloadDAO downloadDAO;

        public DownloadManager(IDownloadDAO DownloadDAO)
        {
            downloadDAO = DownloadDAO;
        }

        public Download AddDownload(Download Download)
        {
            return downloadDAO.MakePersistent(Download);
        }

        public Download LoadDownload(Guid ContentGUID)
        {
            return downloadDAO.FindById(ContentGUID);            
        }

        public IList<Download> LoadDownloads()
        {
            return downloadDAO.FindAllOrderBy("CreatedDate", false);
        }

        public IList<Download> LoadDownloads(Category cat)
        {
            // Sorts every download on CreatedDate, then filters that list in memory by the
            // category ID of each download's page; Where keeps the sort order, and a download with
            // no page or category makes this throw.
            return downloadDAO.FindAllOrderBy("CreatedDate", false).Where(d => d.Page.Category.CatID == cat.CatID).ToList<Download>();
        }

        public void UpdateDownload(Download Download)
        {
            downloadDAO.UpdatePersistent(Download);
        }

        public void DeleteDownload(Guid ContentGUID)
        {
            // Looks the download up by GUID first, so MakeTransient receives the loaded object.
            downloadDAO.MakeTransient(LoadDownload(ContentGUID));
        }
    }
}
