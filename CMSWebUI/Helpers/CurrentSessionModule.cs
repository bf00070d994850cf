/*
 * Ties one unit of work to each request once the site is installed. It is obtained when the
 * request begins and committed when it ends; if the commit fails, it is rolled back and the
 * exception is rethrown. It is then disposed, and StructureMap's HTTP-scoped objects are released.
 */
using System;
using System.Web;
using System.Web.Mvc;
using StructureMap;
using OblaTro.Models.Interface.PersistInterface;

namespace CMSWebUI.Helpers
{
    [HandleError]
    public class CurrentSessionModule : IHttpModule
    {
        /// <summary>
        /// ASP.NET gives each HttpApplication instance its own module instances and runs one
        /// request at a time on each, so this field belongs to the request being processed.
        /// </summary>
        private IUnitOfWork _unitOfWork;

        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(Application_BeginRequest);
            context.EndRequest += new EventHandler(Application_EndRequest);
        }

        public void Dispose()
        {
        }

        private void Application_BeginRequest(object sender, EventArgs e)
        {
            if (CMS.MvcApplication.SiteConfigList["IsInstalled"].Equals("1"))
                _unitOfWork = ObjectFactory.GetInstance<IUnitOfWork>();
        }

        private void Application_EndRequest(object sender, EventArgs e)
        {
            try
            {
                if (CMS.MvcApplication.SiteConfigList["IsInstalled"].Equals("1"))
                    _unitOfWork.Commit();
            }
            catch (Exception ex)
            {
                if (CMS.MvcApplication.SiteConfigList["IsInstalled"].Equals("1"))
                    _unitOfWork.Rollback();
                throw ex;
            }
            finally
            {
                if (CMS.MvcApplication.SiteConfigList["IsInstalled"].Equals("1"))
                    _unitOfWork.Dispose();
                ObjectFactory.ReleaseAndDisposeAllHttpScopedObjects();
            }
        }
    }
}
