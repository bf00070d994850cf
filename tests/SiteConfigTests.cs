/*
 * Exercises the admin's site settings, page layouts, page templates and module manager over HTTP,
 * then checks each change on the page where an admin or a signed-out visitor would see it. The
 * tests post through the admin client from SignedInTest and pass JSON replies to Ok or Refused,
 * which check the OpResult flag in the body. A later GET then confirms the effect. Installing,
 * configuring, removing or moving a module shows on the About pages only after
 * ParsePageLayoutToTemplate is posted for the Content template, so the tests post it after each of
 * these steps. The tests share one running site through the Site collection, and the password test
 * puts back the root password and the homepage name.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace CMS.Tests
{
    /// <summary>
    /// The admin's site settings, page layouts, page templates and module manager, each change seen where the site uses it.
    /// </summary>
    [Collection("Site")]
    public class SiteConfigTests : SignedInTest
    {
        // The seeded Content template (pages About and Team: Content/db_pagetemplates.sql) and its side container.
        private const string ContentTemplate = "2", ContentSide = "4", ContactModule = "10000000-0000-0000-0000-000000000009";
        public SiteConfigTests(InstalledSite site) : base(site)
        {
        }

        /// <summary>
        /// Fails with the whole body as the message unless the reply's JSON has "OpResult":true. It
        /// returns the body so callers can check more of it.
        /// </summary>
        private static string Ok(SiteClient.Response response)
        {
            Assert.True(response.Body.Contains("\"OpResult\":true"), response.Body);
            return response.Body;
        }

        /// <summary>
        /// A reply that carries neither flag, such as an HTML page, fails this check as well as Ok.
        /// </summary>
        private static void Refused(SiteClient.Response response)
        {
            Assert.True(response.Body.Contains("\"OpResult\":false"), response.Body);
        }

        [Fact]
        public void SettingsAndTheAdminPasswordChange()
        {
            Ok(admin.Post("/Admin/SiteConfig/UpdateSiteConfig", "SiteName", "Renamed Site", "HomepageName", "About"));
            // HomepageName is read at each request, SiteName when the site starts.
            Assert.Contains("<title>About</title>", visitor.Get("/").Body);
            // The steps after the restart use a client that signed in after it, not the admin
            // client.
            SiteClient.Restart();
            SiteClient signedIn = site.SignIn();
            Assert.Contains("name=\"SiteName\" value=\"Renamed Site\"", signedIn.Get("/Admin/SiteConfig").Body);
            Assert.Contains("<div class=\"admin-header\">Renamed Site", signedIn.Get("/Admin/CP").Body);

            // A wrong old password is refused. The message the site returns names the username,
            // not the password.
            SiteClient.Response wrongOld = signedIn.Post("/Admin/SiteConfig/UpdateSiteConfig", "OrignAdminPass", "not-it", "NewAdminPass", "changed-pass");
            Refused(wrongOld);
            Assert.Contains("Admin Username save failed!", wrongOld.Body);
            // The right old password changes the password, and the homepage goes back to Home in
            // the same post.
            Ok(signedIn.Post("/Admin/SiteConfig/UpdateSiteConfig", "HomepageName", "Home", "OrignAdminPass", InstalledSite.RootPassword, "NewAdminPass", "changed-pass"));
            // Fresh clients carry no cookies. A login with the old password returns 200, the form
            // shown again, while a successful login redirects with 302.
            Assert.Equal(200, new SiteClient().Post("/Account/Login", "UserName", InstalledSite.Root, "Password", InstalledSite.RootPassword).Status);
            SiteClient withNew = new SiteClient();
            Assert.Equal(302, withNew.Post("/Account/Login", "UserName", InstalledSite.Root, "Password", "changed-pass").Status);
            // Signed in with the new password, this puts InstalledSite.RootPassword back in force.
            Ok(withNew.Post("/Admin/SiteConfig/UpdateSiteConfig", "OrignAdminPass", "changed-pass", "NewAdminPass", InstalledSite.RootPassword));
            Assert.Contains("<title>Home</title>", visitor.Get("/").Body);
        }

        [Fact]
        public void PageLayoutsAreAddedLoadedUpdatedAndDeleted()
        {
            // Spaces are stripped from the Unique name so it can serve as a file name.
            string file = Unique("Promo").Replace(" ", "") + ".vm";
            Ok(admin.Post("/Admin/SiteConfig/AddPageLayout", "Filename", file, "PageLayoutSource", "<div>[[Container1]]</div>"));
            Assert.Contains("<td>" + file + "</td>", admin.Get("/Admin/SiteConfig/PageLayout").Body);
            Ok(admin.Post("/Admin/SiteConfig/UpdatPageLayout", "Filename", file, "PageLayoutSource", "<div>[[Container1]]</div><p>[[Container2]]</p>"));
            Assert.Contains("\"PageLayoutSource\":\"\\u003cdiv\\u003e[[Container1]]\\u003c/div\\u003e\\u003cp\\u003e[[Container2]]", Ok(admin.Get("/Admin/SiteConfig/LoadPageLayout?Filename=" + file)));
            // The seeded layouts list the templates that use them.
            Assert.Contains("<td>TwoColumns.vm</td><td>Content,News", admin.Get("/Admin/SiteConfig/PageLayout").Body);

            // File names outside the layouts' folder are refused.
            Refused(admin.Post("/Admin/SiteConfig/AddPageLayout", "Filename", "../../Web.config", "PageLayoutSource", "x"));
            Refused(admin.Get("/Admin/SiteConfig/LoadPageLayout?Filename=../../Web.config"));
            // The Delete helper is given the page that holds the delete form and the action it
            // posts to.
            Refused(Delete(admin, "/Admin/SiteConfig/PageLayout", "/Admin/SiteConfig/DeletePageLayout", "Filename", "../../Global.asax"));

            // Deleted only by the page's own form, not by a link.
            admin.Get("/Admin/SiteConfig/DeletePageLayout?Filename=" + file);
            // The GET to the delete action has no effect, because the file is still listed
            // afterwards.
            Assert.Contains("<td>" + file + "</td>", admin.Get("/Admin/SiteConfig/PageLayout").Body);
            Ok(Delete(admin, "/Admin/SiteConfig/PageLayout", "/Admin/SiteConfig/DeletePageLayout", "Filename", file));
            Assert.DoesNotContain(file, admin.Get("/Admin/SiteConfig/PageLayout").Body);
        }

        [Fact]
        public void PageTemplatesTakeTheirContainersFromTheirLayoutAndShowInstalledModules()
        {
            string two = Unique("Two").Replace(" ", "") + ".vm", three = Unique("Three").Replace(" ", "") + ".vm", title = Unique("Landing").Replace(" ", "");
            Ok(admin.Post("/Admin/SiteConfig/AddPageLayout", "Filename", two, "PageLayoutSource", "<div>[[Container1]]</div><div>[[Container2]]</div>"));
            Ok(admin.Post("/Admin/SiteConfig/AddPageLayout", "Filename", three, "PageLayoutSource", "[[Container1]][[Container2]][[Container3]]"));
            Ok(admin.Post("/Admin/SiteConfig/AddPageTemplate", "Title", title, "Description", "d", "LayoutFilename", two));
            // Takes the new template's ID from its row in the template list. If no row matches,
            // the ID is empty and the load below fails.
            string id = Regex.Match(admin.Get("/Admin/SiteConfig/PageTemplate").Body, "<td>(\\d+)</td><td>" + title + "</td>").Groups[1].Value;
            string loaded = Ok(admin.Get("/Admin/SiteConfig/LoadPageTemplate?TemplateID=" + id));
            // One ContainerID for each [[ContainerN]] placeholder in the chosen layout, here two.
            Assert.Equal(2, Regex.Matches(loaded, "\"ContainerID\":").Count);
            Assert.Contains("\"LayoutFilename\":\"" + two + "\"", loaded);
            Refused(admin.Post("/Admin/SiteConfig/AddPageTemplate", "Title", "Bad", "LayoutFilename", "../../Web.config"));

            // A change of layout builds the containers again.
            Ok(admin.Post("/Admin/SiteConfig/UpdatePageTemplate", "TemplateID", id, "Title", title + " 3", "Description", "d", "LayoutFilename", three));
            loaded = Ok(admin.Get("/Admin/SiteConfig/LoadPageTemplate?TemplateID=" + id));
            // After the switch to the three-container layout, the template reports three
            // containers.
            Assert.Equal(3, Regex.Matches(loaded, "\"ContainerID\":").Count);
            Assert.Contains("\"Title\":\"" + title + " 3\"", loaded);
            Ok(Delete(admin, "/Admin/SiteConfig/PageTemplate", "/Admin/SiteConfig/DeletePageTemplate", "TemplateID", id));
            Assert.DoesNotContain(title, admin.Get("/Admin/SiteConfig/PageTemplate").Body);

            // The contact form installed into the side of the About page's template, then removed.
            Ok(admin.Post("/Admin/SiteConfig/InstallModules", "PageTemplate", ContentTemplate, "InstalledModule", ContactModule,
                "ModuleNumbers-" + ContactModule, "1", "PageContainerIDs-" + ContactModule, ContentSide, "SortOrder-" + ContactModule, "-1"));
            // The module is installed into container 4 of template 2 with fields suffixed by its
            // GUID. It does not show on the page yet, because the template has not been parsed
            // again.
            Assert.DoesNotContain("class=\"contact\"", visitor.Get("/About").Body);
            Ok(admin.Post("/Admin/SiteConfig/ParsePageLayoutToTemplate", "TemplateID", ContentTemplate));
            string about = visitor.Get("/About").Body;
            // Parsing again keeps the side container's sub-nav and adds the contact form to it.
            Assert.Contains("<div class=\"side\"><ul class=\"sub-nav\">", about);
            Assert.Contains("<form class=\"contact\"", about);
            // The template's JSON now lists the installed module under the title "Contact us".
            Assert.Contains("\"title\":\"Contact us\",\"pageModuleGuid\"", admin.Get("/Admin/SiteConfig/LoadPageTemplate?TemplateID=" + ContentTemplate).Body);

            // The module is removed through the template page's own form, by template ID and
            // module GUID.
            Ok(Delete(admin, "/Admin/SiteConfig/PageTemplate", "/Admin/SiteConfig/RemovePageModule", "TemplateID", ContentTemplate, "ModuleGUIDs", ContactModule));
            Ok(admin.Post("/Admin/SiteConfig/ParsePageLayoutToTemplate", "TemplateID", ContentTemplate));
            about = visitor.Get("/About").Body;
            Assert.DoesNotContain("class=\"contact\"", about);
            // Only the module leaves the side container; the sub-nav stays.
            Assert.Contains("<ul class=\"sub-nav\">", about);
        }

        [Fact]
        public void SnippetModulesAreAddedShownUpdatedAndDeleted()
        {
            string name = Unique("Notice").Replace(" ", ""), file = name + ".vm";
            Ok(admin.Post("/Admin/SiteConfig/AddModule", "Name", name, "Desc", "A notice", "AuthorizeRoles", "Everyone", "Version", "1.0",
                "Filename", file, "ModuleFrontView", "<p class=\"notice\">Closed on Monday</p>"));
            // Singleline lets .*? cross line breaks, and the lazy match takes the first ModuleGUID
            // link after the module's name cell.
            string guid = Regex.Match(admin.Get("/Admin/SiteConfig/ModuleManager").Body, "<td>" + name + "</td>.*?ModuleGUID=([0-9a-f-]{36})", RegexOptions.Singleline).Groups[1].Value;
            string loaded = Ok(admin.Get("/Admin/SiteConfig/LoadModule?ModuleGUID=" + guid));
            Assert.Contains("\"ModuleType\":3", loaded);
            Assert.Contains("Closed on Monday", loaded);
            // A module file path outside the templates' folder is refused, as layout file names
            // are.
            Refused(admin.Post("/Admin/SiteConfig/AddModule", "Name", "Bad", "AuthorizeRoles", "Everyone", "Filename", "../../Web.config", "ModuleFrontView", "x"));

            // Configured into the side of the About page's template.
            Ok(admin.Post("/Admin/SiteConfig/ConfigurePageModule", "Title", name, "Description", "d", "PageTemplate", ContentTemplate,
                "PageContainerIDs", ContentSide, "ModuleGUID", guid));
            Ok(admin.Post("/Admin/SiteConfig/ParsePageLayoutToTemplate", "TemplateID", ContentTemplate));
            // Team is checked because it uses the same seeded Content template as About.
            Assert.Contains("<p class=\"notice\">Closed on Monday</p>", visitor.Get("/About/Team").Body);

            // The same file name: the new text shows on the page at once.
            Ok(admin.Post("/Admin/SiteConfig/UpdateModule", "ModuleGUID", guid, "Name", name + " renamed", "Desc", "", "AuthorizeRoles", "Everyone", "Filename", file,
                "ModuleFrontView", "<p class=\"notice\">Closed on Tuesday</p>"));
            Assert.Contains("\"Name\":\"" + name + " renamed\"", Ok(admin.Get("/Admin/SiteConfig/LoadModule?ModuleGUID=" + guid)));
            // With the file name unchanged, the new text shows without parsing the template again.
            Assert.Contains("<p class=\"notice\">Closed on Tuesday</p>", visitor.Get("/About/Team").Body);

            // A new file name: the template moves to the new file, which the page shows once its template is parsed again.
            Ok(admin.Post("/Admin/SiteConfig/UpdateModule", "ModuleGUID", guid, "Name", name, "AuthorizeRoles", "Everyone", "Filename", "Moved" + file,
                "ModuleFrontView", "<p class=\"notice\">Open on Monday</p>"));
            Assert.Contains("\"FileName\":\"Moved" + file + "\"", Ok(admin.Get("/Admin/SiteConfig/LoadModule?ModuleGUID=" + guid)));
            // Moving the module to a new file name deletes the old file under CMS_RUN's site
            // folder.
            Assert.False(File.Exists(Environment.GetEnvironmentVariable("CMS_RUN") + "/site/Views/ModuleTemplates/" + file));
            Ok(admin.Post("/Admin/SiteConfig/ParsePageLayoutToTemplate", "TemplateID", ContentTemplate));
            // The page takes up the moved file only after the template is parsed again.
            Assert.Contains("<p class=\"notice\">Open on Monday</p>", visitor.Get("/About/Team").Body);

            Ok(Delete(admin, "/Admin/SiteConfig/ModuleManager", "/Admin/SiteConfig/DeleteModule", "ModuleGUID", guid));
            Assert.DoesNotContain(name, admin.Get("/Admin/SiteConfig/ModuleManager").Body);
            Ok(admin.Post("/Admin/SiteConfig/ParsePageLayoutToTemplate", "TemplateID", ContentTemplate));
            // "on Monday" covers the first and the last texts of the module, so after the delete
            // and a parse neither one is left on the page.
            Assert.DoesNotContain("on Monday", visitor.Get("/About/Team").Body);
        }
    }
}
