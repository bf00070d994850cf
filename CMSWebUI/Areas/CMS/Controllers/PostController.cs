/*
 * Takes a posted form of a given type, copies every form field into a dictionary and hands it to
 * the module service with the request URL. The reply is always a success flag sent as text/html.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using OblaTro.Models.Interface.ServiceInterface;
using StructureMap;
using CMSWebUI.Helpers;

namespace CMSWebUI.Areas.CMS.Controllers
{
    public class PostController : Controller
    {
        private IModuleService moduleService;

        public PostController()
        {
            this.moduleService = ObjectFactory.GetInstance<IModuleService>();
        }

        [HttpPost]
        public JsonResult Index(string type)
        {
            IDictionary<string, string> launchFormKeys = new Dictionary<string, string>();

            foreach (string form_key in Request.Form.AllKeys)
            {
                // Each name appears once in AllKeys; a field posted several times comes back with
                // its values joined by commas.
                launchFormKeys.Add(form_key, Request.Form[form_key]);
            }

            this.moduleService.ProcessUserPost(type, Request.Url.ToString(), launchFormKeys);

            return Json(new { success = true }, "text/html");
        }
    }
}
