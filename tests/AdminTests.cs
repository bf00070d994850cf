/*
 * Drives the CMS admin area over HTTP and checks each change where a visitor would see it. The
 * signed-in admin client posts to the admin actions and reads their JSON replies, the visitor
 * client reads the public pages, and Browser submits forms from a page it has opened first.
 * Success, GuidOf, NewGallery and UserWithRoles are the shared steps, and NewGallery writes
 * straight to the database. All tests share the one installed site and its database, so items are
 * found by their titles rather than by position. xUnit runs the tests of the "Site" collection one
 * at a time, while the language test turns multiple languages on, restarts the site, and turns
 * them off again in its finally block.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using PgMembership;
using Xunit;

namespace CMS.Tests
{
    /// <summary>
    /// The admin's control panel, content, news, image galleries and downloads, each change seen on the public page.
    /// </summary>
    [Collection("Site")]
    public class AdminTests : SignedInTest
    {
        /// <summary>
        /// About, News and Downloads are the category values posted as ContentCategory, and each is
        /// read back on /About, /News and /Downloads. Gallery is the GUID of the gallery the
        /// install seeds, listed as "Gallery" on the Image page.
        /// </summary>
        private const string About = "2", News = "4", Downloads = "6", Gallery = "50000000-0000-0000-0000-000000000001";
        public AdminTests(InstalledSite site) : base(site)
        {
        }

        /// <summary>
        /// A plain substring test on the JSON reply, so a reply written as "Success": true (with a
        /// space) fails. The body is the assertion message, so a failure shows the server's reply,
        /// and it is returned so calls can be nested inside Contains.
        /// </summary>
        private static string Success(SiteClient.Response response)
        {
            Assert.True(response.Body.Contains("\"Success\":true"), response.Body);
            return response.Body;
        }

        /// <summary>The ContentGUID of the item titled so in a list page of the admin.</summary>
        private string GuidOf(string listPage, string title)
        {
            // Singleline lets the lazy .*? cross line breaks from the title cell to the nearest
            // ContentGUID after it, which is that row's link. The title is escaped so characters
            // such as "." match literally. The 36 characters cover a lowercase GUID in 8-4-4-4-12
            // form.
            Match row = Regex.Match(admin.Get(listPage).Body, "<td>" + Regex.Escape(title) + "</td>.*?ContentGUID=([0-9a-f-]{36})", RegexOptions.Singleline);
            Assert.True(row.Success, title + " is not listed on " + listPage);
            return row.Groups[1].Value;
        }

        /// <summary>A new gallery on the Gallery page (the admin has no screen that adds one; the wizard seeds one).</summary>
        private static string NewGallery()
        {
            Guid id = Guid.NewGuid();
            // The Title is built with PostgreSQL's || operator, so each gallery gets its own
            // title, "Gallery " followed by its GUID. The PageGUID is the page that NewGallery's
            // summary calls the Gallery page.
            Sql("INSERT INTO Content (ContentGUID, ContentType, Title, PageGUID) VALUES (@id, 'ImageGallery', 'Gallery ' || @id, '20000000-0000-0000-0000-000000000001')", id);
            // Guid.ToString() gives the lowercase hyphenated form that GuidOf's pattern and the
            // Image list page are searched with.
            return id.ToString();
        }

        /// <summary>A user the site's membership knows, with the roles given (the wizard makes only the root user).</summary>
        private static SiteClient UserWithRoles(params string[] roles)
        {
            // "user" plus the first 8 hex digits of a new GUID, such as "user3f2a9c1b", so
            // repeated runs don't collide with users made earlier.
            string name = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            PgMembershipProvider members = new PgMembershipProvider();
            members.Initialize("members", new NameValueCollection { { "connectionStringName", "CMS" } });
            System.Web.Security.MembershipCreateStatus status;
            // The status is not checked; a user that could not be created shows up in the login
            // assertion below.
            members.CreateUser(name, "password1", name + "@example.org", null, null, true, null, out status);
            PgRoleProvider roleProvider = new PgRoleProvider();
            roleProvider.Initialize("roles", new NameValueCollection { { "connectionStringName", "CMS" } });
            // With no roles passed, the provider is not called, and the user signs in with no role
            // at all.
            if (roles.Length > 0) roleProvider.AddUsersToRoles(new[] { name }, roles);
            SiteClient client = new SiteClient();
            // A successful sign-in answers with a redirect (302); a failed one does not.
            Assert.Equal(302, client.Post("/Account/Login", "UserName", name, "Password", "password1").Status);
            return client;
        }

        [Fact]
        public void ControlPanelShowsTheMenuOfTheSignedInRole()
        {
            string root = admin.Get("/Admin/CP").Body;
            Assert.Contains("<a href=\"/Admin/CMS/News\">News</a>", root);
            Assert.Contains("<a href=\"/Admin/SiteConfig/PageLayout\">Page layouts</a>", root);

            string administrator = UserWithRoles("Administrator").Get("/Admin/CP").Body;
            Assert.Contains("<a href=\"/Admin/CMS/Download\">Downloads</a>", administrator);
            // An Administrator gets the content menu but not a single SiteConfig link, unlike the
            // root user.
            Assert.DoesNotContain("/Admin/SiteConfig", administrator);

            // Signed in without an admin role: sent to the sign-in page.
            SiteClient.Response noRole = UserWithRoles().Get("/Admin/CMS");
            Assert.Equal(302, noRole.Status);
            // The requested path is URL-encoded in ReturnUrl (%2f for each slash), and the whole
            // tail is compared.
            Assert.EndsWith("/Account/Login/?ReturnUrl=%2fAdmin%2fCMS", noRole.Location);
        }

        [Fact]
        public void ContentIsAddedListedLoadedUpdatedAndDeleted()
        {
            string first = Unique("Our story"), second = Unique("Our values");
            Success(admin.Post("/Admin/CMS/AddContent", "Title", first, "Body", "<p>Since 1990</p>", "Visible", "true", "ContentCategory", About));
            Success(admin.Post("/Admin/CMS/AddContent", "Title", second, "Body", "<p>Care</p>", "Visible", "true", "ContentCategory", About));
            // The page shows its category's newest content.
            Assert.Contains("<h1>" + second + "</h1>", visitor.Get("/About").Body);

            string guid = GuidOf("/Admin/CMS", second);
            // Both titles must come back from the category's list.
            Assert.Contains(second, Success(admin.Get("/Admin/CMS/LoadContents/" + About)));
            Assert.Contains(first, admin.Get("/Admin/CMS/LoadContents/" + About).Body);
            string loaded = Success(admin.Get("/Admin/CMS/LoadContent?ContentGUID=" + guid + "&Key=Body"));
            Assert.Contains("\"Body\":\"\\u003cp\\u003eCare\\u003c/p\\u003e\"", loaded);

            string renamed = Unique("Our promise");
            Success(admin.Post("/Admin/CMS/UpdateContent", "ContentGUID", guid, "Title", renamed, "Body", "<p>Kept</p>", "MultipleLangKey", "Body"));
            string page = visitor.Get("/About").Body;
            Assert.Contains("<h1>" + renamed + "</h1>", page);
            Assert.Contains("<p>Kept</p>", page);

            // Deleted only by the admin page's own form: not by a link, nor by a form from elsewhere.
            admin.Get("/Admin/CMS/DeleteContent?ContentGUID=" + guid + "&Key=Body");
            admin.Post("/Admin/CMS/DeleteContent", "ContentGUID", guid, "Key", "Body");
            // Neither response is checked. Only the title still being on the page shows that
            // neither request deleted the item.
            Assert.Contains("<h1>" + renamed + "</h1>", visitor.Get("/About").Body);
            Success(Delete(admin, "/Admin/CMS", "/Admin/CMS/DeleteContent", "ContentGUID", guid, "Key", "Body"));
            // With the renamed item gone, the page falls back to the category's remaining content,
            // the older first item.
            Assert.Contains("<h1>" + first + "</h1>", visitor.Get("/About").Body);
        }

        [Fact]
        public void NewsIsAddedWithOrWithoutACoverAndListedLoadedUpdatedDeleted()
        {
            string withCover = Unique("Opening"), withoutCover = Unique("Closing");
            using (Browser browser = Browser.SignedIn())
            {
                // The cover field names the cover; left empty, the item takes the NoImage cover.
                browser.Open("/Admin/CMS/News");
                // The upload field names opening.jpg as the cover.
                Assert.Contains("\"Success\":true", browser.Submit("/Admin/CMS/AddNews", "ContentCategory", News, "Title", withCover, "ShortDesc", "We open", "Body", "<p>Open</p>", "UploadItem", "opening.jpg"));
                browser.Open("/Admin/CMS/News");
                Assert.Contains("\"Success\":true", browser.Submit("/Admin/CMS/AddNews", "ContentCategory", News, "Title", withoutCover, "ShortDesc", "We close", "Body", "<p>Close</p>"));
            }

            Assert.Contains(withCover, Success(admin.Get("/Admin/CMS/LoadNewsList/" + News)));
            string coverGuid = GuidOf("/Admin/CMS/News", withCover), plainGuid = GuidOf("/Admin/CMS/News", withoutCover);
            Assert.Contains("\"FileName\":\"opening.jpg\"", Success(admin.Get("/Admin/CMS/LoadNews?ContentGUID=" + coverGuid + "&Key=Title")));
            // The item added without a cover reports noimage.gif as its file name.
            Assert.Contains("\"FileName\":\"noimage.gif\"", Success(admin.Get("/Admin/CMS/LoadNews?ContentGUID=" + plainGuid + "&Key=Title")));
            string list = visitor.Get("/News").Body;
            Assert.Contains("<img src=\"/Content/Uploads/W200H134opening.jpg\" alt=\"\" /><a href=\"/News/", list);
            // An uploaded cover's thumbnail is pinned under /Content/Uploads, and the NoImage
            // cover's under /Content/Upload.
            Assert.Contains("<img src=\"/Content/Upload/W200H134noimage.gif\" alt=\"\" />", list);

            string renamed = Unique("Reopening");
            // The update names only the ContentGUID, title, summary and key.
            Success(admin.Post("/Admin/CMS/UpdateNews", "ContentGUID", plainGuid, "Title", renamed, "ShortDesc", "Again", "Key", "Title"));
            Assert.Contains(renamed, visitor.Get("/News").Body);

            Success(Delete(admin, "/Admin/CMS/News", "/Admin/CMS/DeleteNews", "ContentGUID", plainGuid, "Key", "Title"));
            Assert.DoesNotContain(renamed, visitor.Get("/News").Body);

            // A file sent with no cover named also takes the NoImage cover.
            string unmarked = Unique("Unmarked");
            // Posted by the admin client directly, without the page's form, unlike the two items
            // above.
            Success(admin.Post("/Admin/CMS/AddNews", "ContentCategory", News, "Title", unmarked, "ShortDesc", "s", "Body", "b", "UploadItem", "plain.jpg"));
            string unmarkedGuid = GuidOf("/Admin/CMS/News", unmarked);
            Assert.Contains("\"FileName\":\"noimage.gif\"", Success(admin.Get("/Admin/CMS/LoadNews?ContentGUID=" + unmarkedGuid + "&Key=Title")));
            Success(Delete(admin, "/Admin/CMS/News", "/Admin/CMS/DeleteNews", "ContentGUID", unmarkedGuid, "Key", "Title"));
        }

        [Fact]
        public void GalleryImagesAreAddedLoadedUpdatedAndAGalleryDeleted()
        {
            using (Browser browser = Browser.SignedIn())
            {
                // Two of the three upload fields named: two images.
                browser.Open("/Admin/CMS/Image");
                // The second upload field and its title are left empty. IsDefaultImage marks
                // hill.jpg as the gallery's cover.
                Assert.Contains("\"Success\":true", browser.Submit("/Admin/CMS/AddGalleryImages", "ContentGUID", Gallery, "UploadItem", "bay.jpg", "title1", "The bay",
                    "UploadItem", "", "title2", "", "UploadItem", "hill.jpg", "title3", "The hill", "IsDefaultImage", "hill.jpg"));
            }
            Assert.Contains("<td>Gallery</td>", admin.Get("/Admin/CMS/Image").Body);
            string loaded = Success(admin.Get("/Admin/CMS/LoadImageGallery?ContentGUID=" + Gallery));
            // The cover's file name is immediately followed by the CoverImage key, which tells it
            // apart from the images' own FileName entries.
            Assert.Contains("\"FileName\":\"hill.jpg\",\"CoverImage\"", loaded);
            // One ImagePath per image, so exactly 2 proves the empty field added nothing.
            Assert.Equal(2, Regex.Matches(loaded, "\"ImagePath\":").Count);
            Assert.Contains("Not found image gallery!", admin.Get("/Admin/CMS/LoadImageGallery?ContentGUID=" + Guid.NewGuid()).Body);
            // This relies on ID coming right before Title in each image's JSON. With no match,
            // Groups[1].Value is "", which the next line rejects.
            string bay = Regex.Match(loaded, "\"ID\":\"([0-9a-f-]{36})\",\"Title\":\"The bay\"").Groups[1].Value;
            Assert.NotEqual("", bay);

            Success(admin.Post("/Admin/CMS/UpdateGalleryImage", "ID", bay, "Title", "The bay at night", "SortOrder", "5", "Visible", "true"));
            string page = visitor.Get("/Gallery").Body;
            // The new title is on the public page, and the other image is untouched.
            Assert.Contains("alt=\"The bay at night\"", page);
            Assert.Contains("alt=\"The hill\"", page);

            // A gallery of its own, its images replaced without its cover (as the form sends it): the cover goes with its image.
            string doomed = NewGallery();
            // First round: a.png and b.png, with b.png as the cover.
            Success(admin.Post("/Admin/CMS/AddGalleryImages", "ContentGUID", doomed, "UploadItem", "a.png", "UploadItem", "b.png", "IsDefaultImage", "b.png", "MultipleLangKey", "Title"));
            // Second round: a.png and c.png, with no IsDefaultImage, so b.png goes and takes the
            // cover with it.
            Success(admin.Post("/Admin/CMS/AddGalleryImages", "ContentGUID", doomed, "UploadItem", "a.png", "UploadItem", "c.png", "MultipleLangKey", "Title"));
            loaded = Success(admin.Get("/Admin/CMS/LoadImageGallery?ContentGUID=" + doomed + "&Key=Title"));
            // An empty file name and an empty CoverImage mean the gallery has no cover left.
            Assert.Contains("\"FileName\":\"\",\"CoverImage\":\"\"", loaded);
            // Only a FileName directly after an ImageThumb belongs to an image; the gallery's own
            // FileName is followed by CoverImage instead. The names come back in posting order,
            // a.png then c.png.
            Assert.Equal(new[] { "a.png", "c.png" }, Regex.Matches(loaded, "\"ImageThumb\":\"[^\"]*\",\"FileName\":\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
            // It is deleted with its images.
            Success(Delete(admin, "/Admin/CMS/Image", "/Admin/CMS/DeleteImageGallery", "ContentGUID", doomed));
            Assert.DoesNotContain(doomed, admin.Get("/Admin/CMS/Image").Body);
            // Deleting one gallery leaves the seeded gallery's images in place.
            Assert.Contains("alt=\"The hill\"", visitor.Get("/Gallery").Body);
        }

        [Fact]
        public void DownloadsAreAddedListedLoadedUpdatedAndDeleted()
        {
            string guide = Unique("Guide"), sheet = Unique("Sheet"), bare = Unique("Bare");
            using (Browser browser = Browser.SignedIn())
            {
                browser.Open("/Admin/CMS/Download");
                // guide.png is uploaded as the download's picture.
                Assert.Contains("\"Success\":true", browser.Submit("/Admin/CMS/AddDownload", "ContentCategory", Downloads, "Title", guide, "ShortDesc", "How to",
                    "FileSize", "1 MB", "FileFormat", "PDF", "DownloadLink", "/Content/Uploads/guide.pdf", "UploadItem", "guide.png"));
                browser.Open("/Admin/CMS/Download");
                // No picture is uploaded here, so the reply later shows noimage.gif.
                Assert.Contains("\"Success\":true", browser.Submit("/Admin/CMS/AddDownload", "ContentCategory", Downloads, "Title", sheet, "ShortDesc", "Numbers",
                    "FileSize", "9 KB", "FileFormat", "XLS", "DownloadLink", "/Content/Uploads/sheet.xls"));
                // No summary: the form is not sent.
                browser.Open("/Admin/CMS/Download");
                // ShortDesc is left out.
                browser.Submit(TimeSpan.FromSeconds(10), "/Admin/CMS/AddDownload", "ContentCategory", Downloads, "Title", bare, "FileSize", "1 KB", "FileFormat", "TXT", "DownloadLink", "/Content/Uploads/bare.txt");
                // The browser is still on the list page, so no submission went through.
                Assert.Equal("/Admin/CMS/Download", browser.Url);
            }
            Assert.DoesNotContain(bare, admin.Get("/Admin/CMS/Download").Body);
            // The search keyword matches sheet's summary, not its title.
            Assert.Contains(sheet, visitor.Get("/Search?Keyword=Numbers").Body);

            string guideGuid = GuidOf("/Admin/CMS/Download", guide), sheetGuid = GuidOf("/Admin/CMS/Download", sheet);
            Assert.Contains("\"FileName\":\"guide.png\"", Success(admin.Get("/Admin/CMS/LoadDownload?ContentGUID=" + guideGuid + "&Key=Title")));
            string loaded = Success(admin.Get("/Admin/CMS/LoadDownload?ContentGUID=" + sheetGuid + "&Key=Title"));
            Assert.Contains("\"FileName\":\"noimage.gif\"", loaded);
            Assert.Contains("\"FileFormat\":\"XLS\"", loaded);

            // FileFormat is not sent, yet the public page still shows XLS, so an update keeps
            // fields it is not given.
            Success(admin.Post("/Admin/CMS/UpdateDownload", "ContentGUID", sheetGuid, "Title", sheet, "ShortDesc", "Numbers", "FileSize", "12 KB", "ContentCategory", Downloads, "Key", "Title"));
            Assert.Contains("Size: 12 KB, Format: XLS", visitor.Get("/Downloads").Body);

            Success(Delete(admin, "/Admin/CMS/Download", "/Admin/CMS/DeleteDownload", "ContentGUID", guideGuid, "Key", "Title"));
            string list = visitor.Get("/Downloads").Body;
            Assert.DoesNotContain(guide, list);
            // Only the deleted download leaves the list.
            Assert.Contains(sheet, list);
        }
    
        [Fact]
        public void LanguagesAreKeptOnlyWithMultipleLanguagesOn()
        {
            string title = Unique("Bilingual");
            // Sent while multiple languages are off.
            Success(admin.Post("/Admin/CMS/AddNews", "Title", title, "Body", "<p>b</p>", "Visible", "true", "ContentCategory", News,
                "Key", "Title", "News-Title-MultipleLangs", "fr:Sans langues"));
            string off = GuidOf("/Admin/CMS/News", title);
            // The French text was dropped: Langs is empty, and the form has no language field.
            Assert.Contains("\"Langs\":[]", Success(admin.Get("/Admin/CMS/LoadNews?ContentGUID=" + off + "&Key=Title")));
            Assert.DoesNotContain("News-Title-MultipleLangs", admin.Get("/Admin/CMS/News").Body);

            // The site reads the setting when it starts.
            Assert.Contains("\"OpResult\":true", admin.Post("/Admin/SiteConfig/UpdateSiteConfig", "EnableMultipleLang", "1").Body);
            SiteClient.Restart();
            try
            {
                // After the restart, a newly signed-in client is used instead of the admin client.
                SiteClient editor = site.SignIn();
                // With languages on, the form offers an empty Chinese field.
                Assert.Contains("name=\"News-Title-MultipleLangs\" value=\"zh:\"", editor.Get("/Admin/CMS/News").Body);

                string news = Unique("Nouvelles");
                // The same field is sent twice, each value written as language:text.
                Success(editor.Post("/Admin/CMS/AddNews", "Title", news, "Body", "<p>b</p>", "Visible", "true", "ContentCategory", News,
                    "Key", "Title", "News-Title-MultipleLangs", "fr:Les nouvelles", "News-Title-MultipleLangs", "en:The news"));
                string guid = GuidOf("/Admin/CMS/News", news);
                string loaded = Success(editor.Get("/Admin/CMS/LoadNews?ContentGUID=" + guid + "&Key=Title"));
                // The Key posted with the news is stored with each text as its MultipleLangKey.
                Assert.Contains("{\"MultipleLangKey\":\"Title\",\"Lang\":\"fr\",\"Content\":\"Les nouvelles\"}", loaded);
                Assert.Contains("\"Lang\":\"en\",\"Content\":\"The news\"", loaded);

                Success(editor.Post("/Admin/CMS/UpdateNews", "ContentGUID", guid, "Title", news, "ShortDesc", "s", "Key", "Title", "News-Title-MultipleLangs", "fr:Nouvelles"));
                loaded = Success(editor.Get("/Admin/CMS/LoadNews?ContentGUID=" + guid + "&Key=Title"));
                Assert.Contains("\"Content\":\"Nouvelles\"", loaded);
                // An update that sends only French replaces the whole set, so the English text is
                // gone.
                Assert.DoesNotContain("The news", loaded);

                string content = Unique("Page text");
                Success(editor.Post("/Admin/CMS/AddContent", "Title", content, "Body", "<p>x</p>", "Visible", "true", "ContentCategory", About,
                    "Content-Body-MultipleLangs", "fr:Texte: un, deux"));
                string contentGuid = GuidOf("/Admin/CMS", content);
                // No Key was posted with this content, so its texts carry no MultipleLangKey.
                Assert.Contains("{\"Lang\":\"fr\",\"Content\":\"Texte: un, deux\"}", Success(editor.Get("/Admin/CMS/LoadContent?ContentGUID=" + contentGuid + "&Key=Body")));
                Success(Delete(editor, "/Admin/CMS", "/Admin/CMS/DeleteContent", "ContentGUID", contentGuid, "Key", "Body"));
                Success(Delete(editor, "/Admin/CMS/News", "/Admin/CMS/DeleteNews", "ContentGUID", guid, "Key", "Title"));

                // A gallery's texts come with its images, are replaced by an image's update and go with the gallery.
                Assert.Contains("name=\"ImageGallery-Title-MultipleLangs\" value=\"zh:\"", editor.Get("/Admin/CMS/Image").Body);
                string gallery = NewGallery();
                // The image's title comes from a field named after its file.
                Success(editor.Post("/Admin/CMS/AddGalleryImages", "ContentGUID", gallery, "UploadItem", "sea.jpg", "ImageTitle-sea.jpg", "Sea",
                    "MultipleLangKey", "Title", "ImageGallery-Title-MultipleLangs", "fr:La mer"));
                loaded = Success(editor.Get("/Admin/CMS/LoadImageGallery?ContentGUID=" + gallery + "&Key=Title"));
                Assert.Contains("{\"MultipleLangKey\":\"Title\",\"Lang\":\"fr\",\"Content\":\"La mer\"}", loaded);
                string image = Regex.Match(loaded, "\"ID\":\"([0-9a-f-]{36})\"").Groups[1].Value;
                // Visible is sent as true and then false, as a checkbox rendered with a hidden
                // false field would post it.
                Success(editor.Post("/Admin/CMS/UpdateGalleryImage", "ID", image, "Title", "Sea", "SortOrder", "0", "Visible", "true", "Visible", "false",
                    "Key", "Title", "ImageGallery-Title-MultipleLangs", "fr:Les vagues"));
                loaded = Success(editor.Get("/Admin/CMS/LoadImageGallery?ContentGUID=" + gallery + "&Key=Title"));
                Assert.Contains("\"Content\":\"Les vagues\"", loaded);
                Assert.DoesNotContain("La mer", loaded);
                Success(Delete(editor, "/Admin/CMS/Image", "/Admin/CMS/DeleteImageGallery", "ContentGUID", gallery, "Key", "Title"));
                // MatchID is compared as text, so the GUID parameter is cast with ::text.
                // PostgreSQL's count(*) is a bigint, hence 0L.
                Assert.Equal(0L, Sql("SELECT count(*) FROM MultipleLang WHERE MatchID = @id::text", Guid.Parse(gallery)));
            }
            finally
            {
                // Restores the setting and restarts the site even when an assertion failed, so the
                // other tests of the collection run with languages off. The response is not
                // checked here.
                site.SignIn().Post("/Admin/SiteConfig/UpdateSiteConfig", "EnableMultipleLang", "0");
                SiteClient.Restart();
            }
        }
    }
}
