/*
 * Drives the running site over HTTP through two clients from SignedInTest: admin posts content
 * through the admin's JSON actions, and visitor reads the public pages and checks the rendered
 * markup. Each test adds its own content, with titles made by Unique, to the categories and
 * gallery that the seed scripts created, so the tests can share one installed site in the Site
 * collection. Rows with no admin action are written by SQL, and the contact form's result is read
 * back from the SMTP log.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CMS.Tests
{
    /// <summary>
    /// The public pages and their modules, with content added through the admin's own actions.
    /// </summary>
    [Collection("Site")]
    public class PublicSiteTests : SignedInTest
    {
        // The seeded categories (Content/db_categories.sql) and the gallery of the Gallery page (db_pages.sql).
        private const string Home = "1", Team = "3", News = "4", Downloads = "6", Gallery = "50000000-0000-0000-0000-000000000001";
        public PublicSiteTests(InstalledSite site) : base(site)
        {
        }

        /// <summary>
        /// Posts the fields the admin's add-content form sends; checking the Success flag of the
        /// JSON answer makes a failing add stop the test here rather than at a later missing-text
        /// assert.
        /// </summary>
        private void AddContent(string category, string title, string body)
        {
            Assert.Contains("\"Success\":true", admin.Post("/Admin/CMS/AddContent", "Title", title, "Body", body, "Visible", "true", "ContentCategory", category).Body);
        }

        [Fact]
        public void PageByAddressWithItsMainMenu()
        {
            AddContent(Home, "Welcome", "<p>Hello visitor</p>");
            string home = visitor.Get("/").Body;
            Assert.Contains("<title>Home</title>", home);
            Assert.Contains("<p>Hello visitor</p>", home);
            // The main menu marks the page being shown as current.
            Assert.Contains("<li class=\"current\"><a href=\"/Home\">Home</a>", home);
            Assert.Contains("<a href=\"/About/Team\">Our team</a>", home);
            Assert.DoesNotContain(">Search</a>", home);
            // The address matches the page without regard to case: /home reaches the Home page as
            // / does.
            Assert.Contains("<p>Hello visitor</p>", visitor.Get("/home").Body);
            // A query part with no '=' is no key for the modules.
            Assert.Contains("<p>Hello visitor</p>", visitor.Get("/home?preview").Body);

            // A last part with four digits and a dash inside it names a page, not an item.
            Sql("WITH c AS (INSERT INTO Category (PCatID, Name, Description, Level, CatSortOrder, SubCatSortOrder) VALUES (2, 'Plans-2024-' || left(@id::text, 6), 'Plans', 2, 2, 9) RETURNING CatID)"
                + " INSERT INTO Page (PageGUID, Title, TemplateID, AuthorizedRoles, CatID) SELECT @id, 'Plans-2024-' || left(@id::text, 6), 2, '', CatID FROM c;"
                + " UPDATE Category SET Node = '2.' || CatID || '.' WHERE Name = 'Plans-2024-' || left(@id::text, 6)", Guid.Parse("a0000000-0000-0000-0000-000000000001"));
            // The SQL adds a category under category 2 with a default page, both titled
            // 'Plans-2024-' plus the first six characters of the fixed id, so 'Plans-2024-a00000'.
            // Node '2.<CatID>.' places it in category 2's branch, and the test reaches that branch
            // at /About.
            Assert.Equal(200, visitor.Get("/About/Plans-2024-a00000").Status);

            // No page at the address: an error page, and the site goes on.
            Assert.Equal(500, visitor.Get("/no-such-page").Status);
            // The 500 for an unknown address must not break the site: the next request to the home
            // page still answers 200.
            Assert.Equal(200, visitor.Get("/").Status);
        }

        [Fact]
        public void ContentPageWithSubNavAndBreadCrumbs()
        {
            string title = Unique("The team");
            AddContent(Team, title, "<p>Who we are</p>");
            string page = visitor.Get("/About/Team").Body;
            Assert.Contains("<h1>" + title + "</h1>", page);
            // The breadcrumb links each ancestor and ends in the current page's plain text; \s*
            // allows whitespace before that last part.
            Assert.Matches("<a href=\"/\">Home</a> &gt; <a href=\"/About\">About us</a> &gt; \\s*Our team", page);
            // The sub navigation marks the current page active and lists its parent as a plain
            // item.
            Assert.Contains("<li class=\"active\"><a href=\"/About/Team\">Our team</a></li>", page);
            Assert.Contains("<li><a href=\"/About\">About us</a></li>", page);
        }

        [Fact]
        public void NewsListIsPagedAndEachItemHasItsDetailsPage()
        {
            // Four items at three a page give a second page holding one item. titles[3] was added
            // last, so it shows on page 1, and titles[0] falls to page 2.
            string[] titles = Enumerable.Range(1, 4).Select(i => Unique("News" + i)).ToArray();
            foreach (string title in titles)
                Assert.Contains("\"Success\":true", admin.Post("/Admin/CMS/AddNews", "Title", title, "ShortDesc", "About " + title, "Body", "<p>Body of " + title + "</p>",
                    "Visible", "true", "ContentCategory", News).Body);

            string first = visitor.Get("/News").Body;
            string second = visitor.Get("/News?page=2").Body;
            // Three a page (NewsList PageSize), newest first.
            Assert.Equal(3, Regex.Matches(first, "<li><img").Count);
            Assert.Contains(titles[3], first);
            Assert.DoesNotContain(titles[0], first);
            Assert.Contains(titles[0], second);
            // Page 2 is marked active in the pager, with a Previous link back to page 1.
            Assert.Contains("<li class=\"active\"><a href=\"/News?page=2\">2</a></li>", second);
            Assert.Contains("<a href=\"/News?page=1\">Previous</a>", second);

            // The details address comes from page 2's link to titles[0]; the pattern requires
            // /News/ followed by four digits and a dash, the item number form.
            string link = Regex.Match(second, "<a href=\"(/News/\\d{4}-[^\"]*)\">" + titles[0] + "</a>").Groups[1].Value;
            Assert.NotEqual("", link);
            string details = visitor.Get(link).Body;
            Assert.Contains("<h1>" + titles[0] + "</h1>", details);
            Assert.Contains("<p>Body of " + titles[0] + "</p>", details);
            // The item number comes from the address, also when the query names one.
            Assert.Contains("<h1>" + titles[0] + "</h1>", visitor.Get(link + "?ItemNum=1").Body);
            // An address in the item form whose item does not exist shows the module's message.
            Assert.Contains("There is no such news item.", visitor.Get("/News/9999-none").Body);
        }

        [Fact]
        public void GalleryShowsItsImages()
        {
            // An eight-character name from a new GUID keeps this image apart from the others that
            // share the seeded gallery.
            string photo = Guid.NewGuid().ToString("N").Substring(0, 8) + ".jpg";
            // The image's title field is named after its file, ImageTitle-<name>, and
            // IsDefaultImage names the same file.
            Assert.Contains("\"Success\":true", admin.Post("/Admin/CMS/AddGalleryImages", "ContentGUID", Gallery, "UploadItem", photo, "IsDefaultImage", photo,
                "ImageTitle-" + photo, "Harbour at dawn").Body);
            string page = visitor.Get("/Gallery").Body;
            Assert.Contains("<a href=\"/Content/Uploads/" + photo + "\"", page);
            // The page shows a thumbnail whose file name carries the W200H110 prefix, and links it
            // to the full file.
            Assert.Contains("<img src=\"/Content/Uploads/W200H110" + photo + "\" alt=\"Harbour at dawn\" />", page);
        }

        [Fact]
        public void DownloadsAreListedAndSearchFindsByKeyword()
        {
            string manual = Unique("Manual"), brochure = Unique("Brochure");
            foreach (string title in new[] { manual, brochure })
                Assert.Contains("\"Success\":true", admin.Post("/Admin/CMS/AddDownload", "Title", title, "ShortDesc", "The " + title, "FileSize", "2 MB",
                    "FileFormat", "PDF", "DownloadLink", "/Content/Uploads/" + title + ".pdf", "Visible", "true", "ContentCategory", Downloads).Body);

            string list = visitor.Get("/Downloads").Body;
            Assert.Contains("<h3>" + manual + "</h3>", list);
            Assert.Contains("<h3>" + brochure + "</h3>", list);
            // Size and format from the add request are shown in the list.
            Assert.Contains("Size: 2 MB, Format: PDF", list);

            // The title is escaped so any spaces or symbols in it survive the query string.
            string found = visitor.Get("/Search?Keyword=" + Uri.EscapeDataString(manual)).Body;
            Assert.Contains("<h3>" + manual + "</h3>", found);
            // Search narrows by keyword: the brochure is in the same category but must not appear.
            Assert.DoesNotContain(brochure, found);
            // The keyword is written back into the search box's value.
            Assert.Contains("value=\"" + manual + "\"", found);
        }

        [Fact]
        public void ContactFormMailsTheContactAddress()
        {
            string message = Unique("Please call me");
            // The contact module is posted through /CMS/Post with its type in the query; its JSON
            // answer uses a lower-case success key, unlike the admin actions.
            SiteClient.Response posted = visitor.Post("/CMS/Post?type=OblaTro.Modules.Contact", "Name", "Ann Lee", "Email", "ann@example.org", "Message", message);
            Assert.Contains("\"success\":true", posted.Body);
            // Waits for the mail that holds this test's own message text, so mail from other tests
            // is not taken for this one.
            string mail = SmtpLog.WaitFor(message);
            Assert.Contains("owner@example.org", mail);
            Assert.Contains("From Ann Lee (ann@example.org)", mail);
            // The contact page renders the form that posts to the same address the test used.
            Assert.Contains("<form class=\"contact\" method=\"post\" action=\"/CMS/Post?type=OblaTro.Modules.Contact\">", visitor.Get("/Contact").Body);
        }
    }
}
