/*
 * Lets MVC's path-based view lookup find .vm templates and wraps each resolved path in a
 * VelocityView. Views and partials share one search list: the controller folder, then Shared,
 * PageTemplates and ModuleTemplates. Area lookups mirror that list under the area folder.
 */
using System.Diagnostics.CodeAnalysis;
using System.Web.Mvc;

namespace CMSWebUI.ViewEngines
{
    public class VelocityViewEngine : VirtualPathProviderViewEngine
    {
        public VelocityViewEngine()
        {
            // The base engine fills {0} with the view name, {1} with the controller and {2} with
            // the area.
            this.PartialViewLocationFormats = this.ViewLocationFormats = new[]
                {
					"~/Views/{1}/{0}.vm",
                    "~/Views/Shared/{0}.vm",
                    "~/Views/PageTemplates/{0}.vm",
                    "~/Views/ModuleTemplates/{0}.vm",
                };

            this.AreaPartialViewLocationFormats = this.AreaViewLocationFormats = new[]
                {
					"~/Areas/{2}/Views/{1}/{0}.vm",
					"~/Areas/{2}/Views/Shared/{0}.vm",
                    "~/Areas/{2}/Views/PageTemplates/{0}.vm",
                    "~/Areas/{2}/Views/ModuleTemplates/{0}.vm",
                };

            this.MasterLocationFormats = new[]
                {
                    "~/Views/Shared/{0}.vm",
                };

            this.AreaMasterLocationFormats = new[]
                {
                    "~/Areas/{2}/Views/Shared/{0}.vm",
                };
        }

        /// <summary>
        /// A partial is built as a full view with no master path.
        /// </summary>
        protected override IView CreatePartialView(ControllerContext controllerContext, string partialPath)
        {
            return CreateView(controllerContext, partialPath, null);
        }

        protected override IView CreateView(ControllerContext controllerContext, string viewPath, string masterPath)
        {
            return new VelocityView(controllerContext, viewPath, masterPath);
        }
    }
}
