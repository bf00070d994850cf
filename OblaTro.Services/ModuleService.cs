using System;
using System.Collections.Generic;
using System.Linq;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Interface.PersistInterface;
using OblaTro.Models.Interface.ServiceInterface;
using OblaTro.Util.Validation;

namespace OblaTro.Services
{
    /// <summary>
    /// Modules, and the page modules' data from the module handlers of the plug-in (bin/Plugin),
    /// each named by its full class name in Module.ModuleHandler.
    /// </summary>
    public class ModuleService : IModuleService
    {
        private IModuleDAO moduleDAO;

        public ModuleService(IModuleDAO ModuleDAO)
        {
            moduleDAO = ModuleDAO;
        }

        public IList<Module> LoadModules()
        {
            return moduleDAO.FindAll();
        }

        public Module LoadModule(Guid ModuleGUID)
        {
            return moduleDAO.FindById(ModuleGUID);
        }

        public void AddModule(Module Module)
        {
            moduleDAO.MakePersistent(Module);
        }

        public void DeleteModule(Guid ModuleGUID)
        {
            moduleDAO.MakeTransient(LoadModule(ModuleGUID));
        }

        /// <summary>
        /// What the module's handler gives for this page and request (FormKeys, as ObjParam);
        /// an empty dictionary for a module with no handler, such as a snippet.
        /// </summary>
        public object LoadModuleData(PageModule PageModule, Page Page, string URL, IDictionary<string, string> FormKeys)
        {
            if (string.IsNullOrEmpty(PageModule.Module.ModuleHandler))
                return new Dictionary<string, object>();

            ModuleContext context = new ModuleContext { PageModule = PageModule, Page = Page, URL = URL, ObjParam = FormKeys };
            return CallHandler(PageModule.Module.ModuleHandler, "LoadViewData", context);
        }

        /// <summary>
        /// Hands what a visitor posted to the ProcessUserPost of the handler that type names.
        /// </summary>
        public void ProcessUserPost(string type, string URL, IDictionary<string, string> FormKeys)
        {
            CallHandler(type, "ProcessUserPost", new UserPostContext { UserPostData = FormKeys });
        }

        private static object CallHandler(string handlerName, string methodName, object argument)
        {
            Type handlerType = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(handlerName)).FirstOrDefault(t => t != null && t.GetMethod(methodName) != null);
            if (handlerType == null)
                throw new ArgumentException("No module handler " + handlerName + " with " + methodName);

            object handler = Activator.CreateInstance(handlerType);
            try
            {
                return handlerType.GetMethod(methodName).Invoke(handler, new[] { argument });
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
