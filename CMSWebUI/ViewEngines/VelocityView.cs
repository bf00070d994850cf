/*
 * Renders an MVC view from an NVelocity template file, optionally wrapped in a master template.
 * The constructor gives each view its own engine, with a file loader rooted at the view's folder,
 * and loads both templates. Render builds a context from view data, request objects and an HTML
 * helper, then merges the view. When a master is set, the view's text is passed into the master as
 * childContent.
 */
#region Using Directives

using System;
using System.Collections;
using System.Web.Mvc;
using NVelocity;
using System.IO;

using Commons.Collections;
using NVelocity.App;
using NVelocity.Context;

#endregion

namespace CMSWebUI.ViewEngines
{
    public class VelocityView : IView, IViewDataContainer
    {
        #region Fields

        private readonly VelocityEngine _velocityEngine = new VelocityEngine();
        private NVelocity.Template _template;
        private NVelocity.Template _masterTemplate;
        private ViewContext _viewContext;

        VelocityContext context = new VelocityContext();

        #endregion

        #region Constructors and Destructors

        public VelocityView(ControllerContext controllerContext, string viewPath, string masterViewPath)
        {
            // Passed to Init empty; the loader settings come from the AddProperty calls on the
            // engine.
            var ep = new ExtendedProperties();

            _velocityEngine.AddProperty("resource.loader", "file");
            // The folder part of viewPath is mapped to a disk path, so the view itself is then
            // loaded by its bare file name.
            _velocityEngine.AddProperty("file.resource.loader.path",
                                        controllerContext.HttpContext.Server.MapPath(
                                            Path.GetDirectoryName(viewPath)));

            _velocityEngine.Init(ep);

            _template = _velocityEngine.GetTemplate(Path.GetFileName(viewPath));


            // The master's path is an application path ("~/Views/Shared/Site.vm"), taken from the
            // application root as a name that begins with '/'.
            _masterTemplate = string.IsNullOrEmpty(masterViewPath) ? 
                null : 
                _velocityEngine.GetTemplate(masterViewPath.TrimStart('~'));
        }

        public void Render(ViewContext viewContext, TextWriter writer)
        {
            _viewContext = viewContext;
            // CreateContext reads _viewContext, so the field has to be set before this call.
            context = CreateContext(_viewContext);

            foreach (var key in viewContext.ViewData.Keys)
            {
                context.Put(key, viewContext.ViewData[key]);
            }

            // With a master, the view's text goes to the master as $childContent.
            if (_masterTemplate != null)
            {
                // The view is rendered into memory first, so the master can place its text
                // wherever it puts $childContent.
                var childContent = new StringWriter();
                _template.Merge(context, childContent);
                context.Put("childContent", childContent.ToString());
                _masterTemplate.Merge(context, writer);
            }
            else
                _template.Merge(context, writer);

            // The response's writer is shared with what renders after this view, so it stays open.
            viewContext.Writer.Flush();
        }

        #endregion

        #region Implemented Interfaces

        #region IViewDataContainer

        public ViewDataDictionary ViewData
        {
            get { return _viewContext.ViewData; }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #endregion

        #region Methods

        private VelocityContext CreateContext
            (ViewContext context)
        {
            // Keys ignore case, so the fixed names set below replace any view-data entry with the
            // same name. For example, a ViewData key "HTML" is overwritten by the helper.
            var entries = new
                Hashtable(StringComparer.InvariantCultureIgnoreCase);

            if (context.ViewData != null)
            {
                foreach (var entry in context.ViewData)
                {
                    entries[entry.Key] = entry.Value;
                }
            }

            entries["viewdata"] = _viewContext.ViewData;
            entries["tempdata"] = _viewContext.TempData;
            entries["routedata"] =
                context.RouteData;
            entries["controller"] = _viewContext.Controller;
            entries["httpcontext"] =
                _viewContext.HttpContext;

            CreateAndAddHelpers(entries, context);

            return new VelocityContext(entries);
        }

        private void CreateAndAddHelpers
            (Hashtable entries, ViewContext context)
        {
            // Both names refer to one helper object. The view is passed as its IViewDataContainer,
            // so the helper reads ViewData through this view.
            entries["html"] = entries["htmlhelper"] = new HtmlHelper(context, this);
        }

        #endregion
    }
}
