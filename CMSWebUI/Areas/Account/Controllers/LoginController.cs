using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace CMSWebUI.Areas.Account.Controllers
{
    /// <summary>
    /// Sign in: the form, and its post checked against the membership provider.
    /// </summary>
    public class LoginController : Controller
    {
        [HttpGet]
        public ActionResult Index(string ReturnUrl)
        {
            ViewData["ReturnUrl"] = ReturnUrl;
            return View();
        }

        [HttpPost]
        public ActionResult Index(string UserName, string Password, string ReturnUrl)
        {
            if (Membership.ValidateUser(UserName, Password))
            {
                FormsAuthentication.SetAuthCookie(UserName, false);
                // Only a path on this site: "//Admin/CP", as the admin's redirect builds it, is "/Admin/CP".
                return Redirect(String.IsNullOrEmpty(ReturnUrl) ? "/Admin/CP" : "/" + ReturnUrl.TrimStart('/'));
            }

            ViewData["ReturnUrl"] = ReturnUrl;
            ViewData["ErrorMessage"] = "The user name or password is wrong.";
            return View();
        }
    }
}
