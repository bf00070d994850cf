/*
 * Signs the user out by clearing the forms-authentication ticket, then sends the GET on to the
 * Login controller's Index action.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace CMSWebUI.Areas.Account.Controllers
{
    public class LogoutController : Controller
    {
        // GET: /Account/Logout/

        [HttpGet]
        public ActionResult Index()
        {
            FormsAuthentication.SignOut();
            return RedirectToAction("Index", "Login");
        }

    }
}
