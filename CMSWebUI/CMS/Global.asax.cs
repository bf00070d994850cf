/*
 * Starts the web application. It registers the area routes, then its own catch-all route, puts the
 * Velocity view engine ahead of the other engines, and builds the StructureMap container from the
 * NHibernate registry plus any registries and conventions found in bin/Plugin. It also holds the
 * process-wide site settings dictionary, which is loaded on first use and then shared by every
 * request.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Collections.Generic;
using OblaTro.Persists.Impl;
using StructureMap;
using OblaTro.Models;
using OblaTro.Util;
using OblaTro.Models.Entities.Admin;
using OblaTro.Models.Entities.Account;
using OblaTro.Models.Entities.Module;
using CMSWebUI.Models;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

using CMSWebUI.ViewEngines;
using OblaTro.Models.Interface.PersistInterface;
using StructureMap.Configuration.DSL;
using Iesi.Collections.Generic;

namespace CMS
{
    public class MvcApplication : HttpApplication
    {
        public static IDictionary<String, String> SiteConfigList
        {
            get
            {
                // The settings are loaded lazily under the lock, so concurrent first requests load
                // them only once; nothing in this class reloads them afterwards.
                lock (lockObj)
                {
                    if (_SiteConfigList == null)
                        lock (lockObj)
                        {
                            _SiteConfigList = Util.AddAllSiteConfigValues();
                        }

                    return _SiteConfigList;
                }
            }
        }
        private static IDictionary<String, String> _SiteConfigList = null;
        private  static readonly object lockObj = new object();

        private static Action<IInitializationExpression> action;

        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // The catch-all route sends every path not already taken by an area route or the axd
            // ignore to Home/Index in the CMS controllers namespace, with the whole path in Name,
            // for example about/team.
            routes.MapRoute("CMS", "{*Name}", new { controller = "Home", action = "Index", Id = UrlParameter.Optional }, new[] { "CMSWebUI.Areas.CMS.Controllers" });


            routes.MapRoute(
                "Default", // Route name
                "{controller}/{action}/{id}", // URL with parameters
                new { controller = "Home", action = "Index", Id = UrlParameter.Optional }, new[] { "CMSWebUI.Areas.CMS.Controllers" } // Parameter defaults                
            );

      


        }

        protected void Application_Start()
        {
            // Areas are registered first so that their routes come before the catch-all, which
            // would otherwise match every URL.
            AreaRegistration.RegisterAllAreas();

            RegisterRoutes(RouteTable.Routes);


            ViewEngines.Engines.Insert(0, new VelocityViewEngine());

            ScanAssemblies();          
           
        }

        public void RegisterSiteConfigs()
        {

        }

        public void ScanAssemblies()
        {
          
            string pluginPath = Server.MapPath("~/bin/Plugin");
            // Initialize resets the container, so it has to run before Configure adds the plugin
            // scan.
            ObjectFactory.Initialize(x =>
            {
                x.UseDefaultStructureMapConfigFile = true;
                x.AddRegistry(new NHibernateRegistry());
            });
            ObjectFactory.Configure(c =>
                c.Scan(x =>
                {
                    x.LookForRegistries();
                    x.AssembliesFromPath(pluginPath);
                    x.ExcludeType<OblaTro.Models.Interface.WebUIInterface.ICMSPage>();
                    x.WithDefaultConventions();
                }));
            

             
               
            

        }


    }


}
