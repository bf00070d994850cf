/*
 * Drives the installed CMS site end to end over HTTP. An xunit collection fixture runs the install
 * wizard once and keeps each response, and every test in the "Site" collection receives that one
 * instance, either asserting on the kept responses or signing in afresh. The fixture constructor's
 * order matters: the install page is read before and after the settings file is deleted, the
 * database step comes before the seven module steps, and the site is restarted before the final
 * page read. SignedInTest gives derived tests a root-signed-in client, a plain visitor, and
 * helpers for raw SQL and deletes protected by an anti-forgery field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Npgsql;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using CMSWebUI.ViewEngines;
using Xunit;

namespace CMS.Tests
{
    /// <summary>
    /// The site installed once by its own wizard, as a new user installs it, with the database test.sh made for it.
    /// </summary>
    public class InstalledSite
    {
        /// <summary>
        /// Root credentials are used by both the wizard's ConfigSite step and SignIn, so the two
        /// must agree or every sign-in fails.
        /// </summary>
        public const string Root = "root", RootPassword = "root-secret";
        public readonly List<SiteClient.Response> Wizard = new List<SiteClient.Response>();
        /// <summary>
        /// These responses are kept so tests can assert on them without installing again, since the
        /// install test shows the wizard refuses a second run once installed.
        /// </summary>
        public readonly SiteClient.Response InstallPageBefore, InstallPageWithoutFile, InstallPageAfter, WrongPassword, ShortRootPassword;

        public InstalledSite()
        {
            SiteClient visitor = new SiteClient();
            // This read happens before anything is changed, so both settings files should report
            // OK.
            InstallPageBefore = visitor.Get("/Admin/Install");
            // A missing settings file is reported on the page (the page writes it again).
            File.Delete(Path.Combine(Environment.GetEnvironmentVariable("CMS_RUN") ?? "run", "site/bin/Database.config"));
            // This second read is made with the settings file gone, and the test expects "Failed"
            // for it.
            InstallPageWithoutFile = visitor.Get("/Admin/Install");
            // Each setting falls back to its default when the environment variable is unset.
            string db = Environment.GetEnvironmentVariable("CMS_DB") ?? "cms_site_test";
            string user = Environment.GetEnvironmentVariable("CMS_DB_USER") ?? "cms_site_test";
            string password = Environment.GetEnvironmentVariable("CMS_DB_PASSWORD") ?? "cms_test's";
            // A mistyped password first; the second try, right, still sets the site up.
            WrongPassword = visitor.Post("/Admin/Install/SetupDatabase", "DatabaseHost", "127.0.0.1", "DatabaseName", db, "DatabaseUsername", user, "DatabasePassword", "mistyped");
            // Only accepted steps go into Wizard; the mistyped attempt is kept apart in
            // WrongPassword, so Wizard ends at nine entries.
            Wizard.Add(visitor.Post("/Admin/Install/SetupDatabase", "DatabaseHost", "127.0.0.1", "DatabaseName", db, "DatabaseUsername", user, "DatabasePassword", password));
            // The steps run on the database set up above, whatever connection string a request names.
            string elsewhere = Uri.EscapeDataString("Server=127.0.0.1;Database=postgres;User Id=postgres;Password=x");
            // The loop runs steps 1 to 7. Only step 1 carries the foreign ConnStr, which is
            // escaped because it contains '=' and ';'.
            for (int step = 1; step <= 7; step++)
                Wizard.Add(visitor.Get("/Admin/Install/InstallModules?id=" + step + (step == 1 ? "&ConnStr=" + elsewhere : "") + "&databasename=" + db));
            // A root password that the membership refuses: nothing is set up, and the wizard can be run again.
            ShortRootPassword = visitor.Post("/Admin/Install/ConfigSite", "SiteName", "Test Site", "SiteRootName", Root, "SiteRootPassword", "abc", "SiteEmail", "site@example.org");
            Wizard.Add(visitor.Post("/Admin/Install/ConfigSite", "SiteName", "Tom & Jerry's Site", "WebSiteURL", SiteClient.BaseUrl + "/", "SiteRootName", Root,
                "SiteRootPassword", RootPassword, "SiteEmail", "site@example.org", "SysEmailFromTitle", "Test Site", "ContactEmail", "owner@example.org",
                "SMTP", "127.0.0.1", "SMTPEnableSSL", "0", "SysEmailUsername", "", "SysEmailPassword", "", "ForgetPasswordSubject", "Password"));
            // The restart means the final install page is read from a freshly started site, after
            // the wizard has written its settings.
            SiteClient.Restart();
            InstallPageAfter = visitor.Get("/Admin/Install");
        }

        /// <summary>A visitor signed in as the root user.</summary>
        public SiteClient SignIn()
        {
            // Each call makes a new client, so each caller gets its own session.
            SiteClient admin = new SiteClient();
            SiteClient.Response response = admin.Post("/Account/Login", "UserName", Root, "Password", RootPassword);
            // A successful login answers with a 302 redirect, while a wrong password gets a 200
            // with the form again. Throwing here makes every SignedInTest constructor fail, so a
            // broken install shows up before any test body runs.
            if (response.Status != 302) throw new InvalidOperationException("sign in failed: " + response.Status);
            return admin;
        }
    }

    /// <summary>
    /// A test of the installed site with the root user signed in (admin) and a visitor.
    /// </summary>
    public abstract class SignedInTest
    {
        protected readonly InstalledSite site;
        protected readonly SiteClient admin;
        protected readonly SiteClient visitor = new SiteClient();

        protected SignedInTest(InstalledSite site)
        {
            this.site = site;
            // xunit builds a new test class instance for each test, so each test signs in afresh.
            admin = site.SignIn();
        }

        protected static string Unique(string text)
        {
            // Six hex characters of a new GUID are appended, so repeated runs on the same database
            // don't collide; for example "Page" becomes "Page 3f9a1c".
            return text + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        /// <summary>Runs the SQL, with the value @id, on the site's database.</summary>
        protected static object Sql(string sql, Guid id)
        {
            // Each call opens its own connection from the test's "CMS" connection string.
            // ExecuteScalar returns the first column of the first row, or null when there is no
            // row.
            using (NpgsqlConnection connection = new NpgsqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["CMS"].ConnectionString))
            {
                connection.Open();
                NpgsqlCommand command = new NpgsqlCommand(sql, connection);
                // The parameter name "id" binds to @id in the caller's SQL.
                command.Parameters.AddWithValue("id", id);
                return command.ExecuteScalar();
            }
        }

        /// <summary>Sends a delete form of an admin page as its button does: the fields, and the page's anti-forgery field.</summary>
        protected static SiteClient.Response Delete(SiteClient client, string page, string action, params string[] form)
        {
            // The token is scraped from the page's HTML. The regex needs name to come before value
            // inside the same tag, so a tag written the other way round fails the assertion below.
            System.Text.RegularExpressions.Match token = System.Text.RegularExpressions.Regex.Match(client.Get(page).Body, "name=\"__RequestVerificationToken\"[^>]*value=\"([^\"]*)\"");
            Assert.True(token.Success, "no anti-forgery field on " + page);
            // The token is appended after the caller's fields as one more name/value pair, which
            // keeps the flat alternating list that Post takes.
            return client.Post(action, form.Concat(new[] { "__RequestVerificationToken", token.Groups[1].Value }).ToArray());
        }
    }

    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<InstalledSite> { }

    [Collection("Site")]
    public class SiteTests
    {
        private readonly InstalledSite site;

        public SiteTests(InstalledSite site)
        {
            this.site = site;
        }

        [Fact]
        public void InstallWizardInstallsIntoAnEmptyDatabase()
        {
            Assert.Contains("bin/Database.config: OK", site.InstallPageBefore.Body);
            Assert.Contains("bin/hibernate.cfg.xml: OK", site.InstallPageBefore.Body);
            Assert.Contains("bin/Database.config: Failed", site.InstallPageWithoutFile.Body);
            Assert.StartsWith("{\"status\":false", site.WrongPassword.Body);
            Assert.Equal("{\"status\":false,\"message\":\"InvalidPassword\"}", site.ShortRootPassword.Body);
            // The nine entries are one SetupDatabase, seven InstallModules and one ConfigSite.
            Assert.Equal(9, site.Wizard.Count);
            foreach (SiteClient.Response step in site.Wizard)
                Assert.StartsWith("{\"status\":true", step.Body);
            Assert.Contains("CMS has been installed!", site.InstallPageAfter.Body);
            // Installed, the wizard does nothing more.
            Assert.Contains("\"status\":false", new SiteClient().Post("/Admin/Install/ConfigSite", "SiteRootName", "x", "SiteRootPassword", "y").Body);
        }

        [Fact]
        public void SignInReachesTheControlPanelAndSignOutLeavesIt()
        {
            SiteClient visitor = new SiteClient();
            // Location may be relative, so it is resolved against BaseUrl and only the path is
            // compared.
            Assert.Equal("/Account/Login", new Uri(new Uri(SiteClient.BaseUrl), visitor.Get("/Admin/CP").Location).AbsolutePath);

            SiteClient.Response wrong = visitor.Post("/Account/Login", "UserName", InstalledSite.Root, "Password", "wrong-password");
            // A wrong password gives 200 with the form again, not a redirect, and the next check
            // confirms no session was made.
            Assert.Equal(200, wrong.Status);
            Assert.Contains("The user name or password is wrong.", wrong.Body);
            Assert.Equal(302, visitor.Get("/Admin/CP").Status);

            // The admin area's own redirect sends ReturnUrl=//Admin/..., which stays on this site.
            SiteClient.Response signedIn = visitor.Post("/Account/Login", "UserName", InstalledSite.Root, "Password", InstalledSite.RootPassword, "ReturnUrl", "//Admin/CMS/News");
            Assert.EndsWith("/Admin/CMS/News", signedIn.Location);
            // Removing "://" drops the scheme's slashes, so any "//Admin" that is left would mean
            // the redirect kept the double slash, which a browser reads as a host name.
            Assert.DoesNotContain("//Admin", signedIn.Location.Replace("://", ""));
            SiteClient.Response controlPanel = visitor.Get("/Admin/CP");
            Assert.Equal(200, controlPanel.Status);
            Assert.Contains("<a href=\"/Admin/CMS/News\">News</a>", controlPanel.Body);
            Assert.Contains("<a href=\"/Admin/SiteConfig/ModuleManager\">Module manager</a>", controlPanel.Body);

            Assert.EndsWith("/Account/Login", visitor.Get("/Account/Logout").Location);
            // After logout the control panel redirects again, which shows the session no longer
            // signs in.
            Assert.Equal(302, visitor.Get("/Admin/CP").Status);
        }

        [Fact]
        public void TextBoxHelperWritesTheInputWithItsAttributes()
        {
            // In a hosted ASP.NET domain, as views run: an HttpContext takes over the configuration of its domain.
            TextBoxWriter writer = SiteTest.Hosted<TextBoxWriter>();
            // writer is a proxy into the hosted domain, so Write runs there and only the returned
            // string comes back across the boundary.
            string box = writer.Write("Title", "Hello", "class", "wide");
            Assert.Contains("name=\"Title\"", box);
            Assert.Contains("value=\"Hello\"", box);
            Assert.Contains("class=\"wide\"", box);
            // A null value takes the overload without a value argument, which the test still
            // expects to write an empty value attribute.
            Assert.Contains("value=\"\"", writer.Write("Empty", null));
        }

        public class TextBoxWriter : MarshalByRefObject
        {
            public string Write(string name, string value, params string[] attributes)
            {
                HttpContextBase http = new HttpContextWrapper(new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(new StringWriter())));
                ViewDataDictionary viewData = new ViewDataDictionary();
                ViewContext context = new ViewContext(new ControllerContext(http, new RouteData(), new LoginStub()), new ViewStub(), viewData, new TempDataDictionary(), new StringWriter());
                HtmlHelper html = new HtmlHelper(context, new ViewDataContainerStub { ViewData = viewData });
                System.Collections.Hashtable htmlAttributes = new System.Collections.Hashtable();
                // Attributes are read as name/value pairs. A trailing name with no value is
                // dropped, because the loop needs i + 1 to be in range.
                for (int i = 0; i + 1 < attributes.Length; i += 2) htmlAttributes[attributes[i]] = attributes[i + 1];
                return value == null ? html.TextBox(name, htmlAttributes) : html.TextBox(name, value, htmlAttributes);
            }
        }

        /// <summary>
        /// The stubs only satisfy the ViewContext and HtmlHelper constructors; Render does nothing
        /// because no view is rendered.
        /// </summary>
        private class LoginStub : Controller { }

        private class ViewStub : IView
        {
            public void Render(ViewContext viewContext, TextWriter writer) { }
        }

        private class ViewDataContainerStub : IViewDataContainer
        {
            public ViewDataDictionary ViewData { get; set; }
        }
    }
}
