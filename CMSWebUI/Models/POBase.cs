/*
 * Holds a controller and action name pair, and exposes the current request's context through
 * HttpContext.Current.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;


namespace CMSWebUI.Models
{
    public class POBase
    {
        public string controllerName;
        public string actionName;

		public HttpContext HttpContext
        {
            get
            {
                return HttpContext.Current;
            }
        }

        public POBase(string ControllerName, string ActionName)
        {
            controllerName = ControllerName;
            actionName = ActionName;
        }
    }
}
