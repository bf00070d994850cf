using System;
using System.Collections.Generic;
using System.IO;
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
        public const string Root = "root", RootPassword = "root-secret";
        public readonly List<SiteClient.Response> Wizard = new List<SiteClient.Response>();
        public readonly SiteClient.Response InstallPageBefore, InstallPageAfter;

        public InstalledSite()
        {
            SiteClient visitor = new SiteClient();
            InstallPageBefore = visitor.Get("/Admin/Install");
            string db = Environment.GetEnvironmentVariable("CMS_DB") ?? "cms_site_test";
            string user = Environment.GetEnvironmentVariable("CMS_DB_USER") ?? "cms_site_test";
            string password = Environment.GetEnvironmentVariable("CMS_DB_PASSWORD") ?? "cms_test's";
            Wizard.Add(visitor.Post("/Admin/Install/SetupDatabase", "DatabaseHost", "127.0.0.1", "DatabaseName", db, "DatabaseUsername", user, "DatabasePassword", password));
            string connection = Uri.EscapeDataString("Server=127.0.0.1;Database=" + db + ";User Id=" + user + ";Password=" + password);
            for (int step = 1; step <= 7; step++)
                Wizard.Add(visitor.Get("/Admin/Install/InstallModules?id=" + step + "&ConnStr=" + connection + "&databasename=" + db));
            Wizard.Add(visitor.Post("/Admin/Install/ConfigSite", "SiteName", "Test Site", "WebSiteURL", SiteClient.BaseUrl + "/", "SiteRootName", Root,
                "SiteRootPassword", RootPassword, "SiteEmail", "site@example.org", "SysEmailFromTitle", "Test Site", "ContactEmail", "owner@example.org",
                "SMTP", "127.0.0.1", "SMTPEnableSSL", "0", "SysEmailUsername", "", "SysEmailPassword", "", "ForgetPasswordSubject", "Password"));
            SiteClient.Restart();
            InstallPageAfter = visitor.Get("/Admin/Install");
        }

        /// <summary>A visitor signed in as the root user.</summary>
        public SiteClient SignIn()
        {
            SiteClient admin = new SiteClient();
            SiteClient.Response response = admin.Post("/Account/Login", "UserName", Root, "Password", RootPassword);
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
            admin = site.SignIn();
        }

        protected static string Unique(string text)
        {
            return text + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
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
            Assert.Equal("/Account/Login", new Uri(new Uri(SiteClient.BaseUrl), visitor.Get("/Admin/CP").Location).AbsolutePath);

            SiteClient.Response wrong = visitor.Post("/Account/Login", "UserName", InstalledSite.Root, "Password", "wrong-password");
            Assert.Equal(200, wrong.Status);
            Assert.Contains("The user name or password is wrong.", wrong.Body);
            Assert.Equal(302, visitor.Get("/Admin/CP").Status);

            // The admin area's own redirect sends ReturnUrl=//Admin/..., which stays on this site.
            SiteClient.Response signedIn = visitor.Post("/Account/Login", "UserName", InstalledSite.Root, "Password", InstalledSite.RootPassword, "ReturnUrl", "//Admin/CMS/News");
            Assert.EndsWith("/Admin/CMS/News", signedIn.Location);
            Assert.DoesNotContain("//Admin", signedIn.Location.Replace("://", ""));
            SiteClient.Response controlPanel = visitor.Get("/Admin/CP");
            Assert.Equal(200, controlPanel.Status);
            Assert.Contains("<a href=\"/Admin/CMS/News\">News</a>", controlPanel.Body);
            Assert.Contains("<a href=\"/Admin/SiteConfig/ModuleManager\">Module manager</a>", controlPanel.Body);

            Assert.EndsWith("/Account/Login", visitor.Get("/Account/Logout").Location);
            Assert.Equal(302, visitor.Get("/Admin/CP").Status);
        }

        [Fact]
        public void TextBoxHelperWritesTheInputWithItsAttributes()
        {
            // In a hosted ASP.NET domain, as views run: an HttpContext takes over the configuration of its domain.
            TextBoxWriter writer = SiteTest.Hosted<TextBoxWriter>();
            string box = writer.Write("Title", "Hello", "class", "wide");
            Assert.Contains("name=\"Title\"", box);
            Assert.Contains("value=\"Hello\"", box);
            Assert.Contains("class=\"wide\"", box);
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
                for (int i = 0; i + 1 < attributes.Length; i += 2) htmlAttributes[attributes[i]] = attributes[i + 1];
                return value == null ? html.TextBox(name, htmlAttributes) : html.TextBox(name, value, htmlAttributes);
            }
        }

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
