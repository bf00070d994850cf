/*
 * Builds view data for a site's page modules. Each module class gets its managers from
 * StructureMap's ObjectFactory in its constructor and exposes LoadViewData(ModuleContext). That
 * method reads the current page, URL and ObjParam query values and returns named entries of
 * anonymous objects for a view. The listing modules (DownloadList, EventPhotos, EventList, Search)
 * keep visible records, shape them, pass the full count to Pagination and then cut the list down
 * to the requested page. SubNav and BreadCrumbMenu turn a category's Node string of dot-separated
 * ids into a URL by loading each category's Name. EventList writes item URLs ending in a
 * four-digit number that EventDetails parses back to find the news item, and Contact also fills a
 * mail template from a form post and sends it.
 */
namespace OblaTro.Modules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using OblaTro.Models.Entities.Item;
    using OblaTro.Models.Entities.Module;
    using OblaTro.Models.Entities.Sitemap;
    using OblaTro.Models.Interface.ServiceInterface;
    using OblaTro.Util.Validation;
    using StructureMap;
    using Util;

    /// <summary>
    /// The sub nav.
    /// </summary>
    public class SubNav
    {
        /// <summary>
        /// Serves two kinds of category lookup: the siblings of the current page's category, and
        /// each category named in a Node path.
        /// </summary>
        private ISitemapManager sitemapManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubNav" /> class.
        /// </summary>
        public SubNav()
        {
            // Resolved from the StructureMap container when the module is constructed, so every
            // LoadViewData call on this instance uses the same manager.
            this.sitemapManager = ObjectFactory.GetInstance<ISitemapManager>();   
        }
 
        /// <summary>
        /// load sub page list
        /// </summary>
        /// <param name="ModuleContext">Module context</param>
        /// <returns>View Data</returns>
        public Dictionary<string, object> LoadViewData(ModuleContext ModuleContext)
        {
            Dictionary<string, object> viewData = new Dictionary<string, object>();
            // Loads the categories that share the current page category's parent (PCat): the
            // current category and its siblings.
            IList<Category> cats = this.sitemapManager.LoadCategoriesByParentCategory(ModuleContext.Page.Category.PCat);

            IList<object> viewDataList = new List<object>();

            for (int i = 0; i < cats.Count; i++)
            {
                // Marks the entry for the category the current page belongs to, so the view can
                // highlight it.
                bool itemActive = cats[i].CatID == ModuleContext.Page.Category.CatID;

                // Node holds the category path as dot-separated ids with empty pieces dropped, so
                // "1..4." yields ids 1 and 4.
                string[] node = cats[i].Node.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                string url = "/";
                // Each id costs one LoadCategory call, and the names are joined in Node order:
                // Node "1.4.9" gives "/Name1/Name4/Name9/" before trimming.
                foreach (string id in node)
                {
                    Category category = this.sitemapManager.LoadCategory(Convert.ToInt32(id));
                    url += category.Name + "/";
                }

                // Removes the trailing slash; with an empty Node the URL "/" trims to an empty
                // string.
                url = url.TrimEnd(new char[] { '/' });
                viewDataList.Add(new { Name = cats[i].Name, Desc = cats[i].Desc, URL = url, ItemActive = itemActive });
            }

            // The list holds one anonymous object per category, in the order
            // LoadCategoriesByParentCategory returned them.
            viewData.Add("SubNavs", viewDataList);

            return viewData;
        }
    }

    /// <summary>
    /// The download list.
    /// </summary>
    public class DownloadList 
    {
        /// <summary>
        /// The download manager.
        /// </summary>
        private IDownloadManager downloadManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadList" /> class.
        /// </summary>
        public DownloadList()
        {
            this.downloadManager = ObjectFactory.GetInstance<IDownloadManager>();
        }

        /// <summary>
        /// load downloade files
        /// </summary>
        /// <param name="ModuleContext">
        /// Module context
        /// </param>
        /// <returns>
        /// View Data
        /// </returns>
        public Dictionary<string, object> LoadViewData(ModuleContext ModuleContext)
        {
            Dictionary<string, object> viewData = new Dictionary<string, object>();
            // Loads every download of the current page's category; visibility is filtered in the
            // loop below.
            IList<Download> downloads = this.downloadManager.LoadDownloads(ModuleContext.Page.Category);

            IList<object> viewDataList = new List<object>();

            foreach (Download download in downloads)
            {
                // Hidden downloads are skipped, so they are neither shown nor counted by the
                // pagination.
                if (download.Visible)
                {
                    // The thumbnail path removes the file name from Path and puts "W200H134" in
                    // front of it: Path "/Content/Upload/a.jpg" with FileName "a.jpg" becomes
                    // "/Content/Upload/W200H134a.jpg". A missing image or an empty ItemGUID falls
                    // back to the placeholder image.
                    string coverImage = download.CoverImage != null && download.CoverImage.ItemGUID != Guid.Empty ? download.CoverImage.Path.Replace(download.CoverImage.FileName, string.Empty) + "W200H134" + download.CoverImage.FileName : "/Content/Upload/noimage.gif";
                    // The label texts are read from the module's configuration for every item, so
                    // each entry carries its own copy of the same labels.
                    var item = new { coverImage = coverImage, title = download.Title, fileSize = download.FileSize, fileFormat = download.FileFormat, downloadLink = download.DownloadLink, uploadDate = download.UploadedDate.ToShortDateString(), shortDesc = download.ShortDesc, fileSizeText = Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "FileSizeText"), fileFormatText = Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "FileFormatText"), uploadDateText = Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "UploadDateText"), downloadLinkText = Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "DownloadLink") };

                    viewDataList.Add(item);
                }
            }

            // ObjParam is used as the query parameter map; its "page" value picks the page and
            // defaults to 1 when absent.
            var param = ModuleContext.ObjParam as IDictionary<string, string>;
            // PageSize decides both how many entries Pagination counts per page and how many are
            // taken in the slice below.
            int pageSize = Convert.ToInt32(Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PageSize"));
            int pageNumber = param.ContainsKey(@"page") ? Convert.ToInt32(param["page"]) : 1;

            int pageSlots = Convert.ToInt32(Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PaginationSize"));
            // Pagination gets the count of all visible entries before slicing, so its links cover
            // the whole list; each link is the current URL plus "?page=" and a number.
            var pagination = new Pagination(viewDataList.Count, pageSize, pageSlots, ModuleContext.URL + "?page=", Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PaginationPrevText"), Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PaginationNextText"), pageNumber);
            viewData.Add("pagination", pagination.Pages);
            // Keeps only the requested page: page 3 with PageSize 10 skips 20 entries and takes up
            // to 10; a page past the end yields an empty list.
            viewDataList = viewDataList.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();

            viewData.Add("Downloads", viewDataList);

            return viewData;
        }
    }

    /// <summary>
    /// The pagination.
    /// </summary>
    public class Pagination
    {
        /// <summary>
        /// The records total num.
        /// </summary>
        private int totalRecordNum;

        /// <summary>
        /// The page size.
        /// </summary>
        private int pageSize;

        /// <summary>
        /// The pages number.
        /// </summary>
        private int maxDispNum;

        /// <summary>
        /// The page u r l.
        /// </summary>
        private string pageURL;

        /// <summary>
        /// The prev page text.
        /// </summary>
        private string prevPageText;

        /// <summary>
        /// The next PageT e x t.
        /// </summary>
        private string nextPageText;

        /// <summary>
        /// The current page.
        /// </summary>
        private int currentPage;

        /// <summary>
        /// The pages.
        /// </summary>
        private IList<object> pages;

        /// <summary>
        /// Initializes a new instance of the <see cref="Pagination" /> class.
        /// </summary>
        /// <param name="TotalRecordNum">
        /// Total data record number
        /// </param>
        /// <param name="PageSize">
        /// Max number of data record for each page
        /// </param>
        /// <param name="MaxDispNum">
        /// The max display number.
        /// </param>
        /// <param name="PageURL">
        /// URL for change page
        /// </param>
        /// <param name="PrevPageText">
        /// The prev page text.
        /// </param>
        /// <param name="NextPageText">
        /// The next page text.
        /// </param>
        /// <param name="CurrentPage">
        /// The current page.
        /// </param>
        public Pagination(int TotalRecordNum, int PageSize, int MaxDispNum, string PageURL, string PrevPageText, string NextPageText, int CurrentPage)
        {
            // Only stores the arguments; all page arithmetic happens when Pages is read.
            this.totalRecordNum = TotalRecordNum;
            this.pageSize = PageSize;
            this.maxDispNum = MaxDispNum;
            this.pageURL = PageURL;
            this.prevPageText = PrevPageText;
            this.nextPageText = NextPageText;
            this.currentPage = CurrentPage;
            // The list that the Pages getter fills; it starts empty.
            this.pages = new List<object>();
        }

        /// <summary>
        /// Gets the pages.
        /// </summary>
        /// <value>
        /// The pages.
        /// </value>
        public IList<object> Pages
        {
            // Each read appends a previous link, the numbered links and a next link to the stored
            // list, and each listing module in this file reads Pages once per instance.
            get
            {
                // The previous link points to page 1 when on the first page, else to the page
                // before: currentPage 4 gives pageURL + "3".
                object model = new { text = this.prevPageText, url = this.currentPage <= 1 ? this.pageURL + "1" : this.pageURL + (this.currentPage - 1).ToString(), active = false };
                this.pages.Add(model);
                // Ceiling division: 23 records at 10 per page give 2 full pages plus 1 for the
                // remainder, so 3 pages, while 20 records give exactly 2.
                int totalPageNum = this.totalRecordNum / this.pageSize + (this.totalRecordNum % this.pageSize > 0 ? 1 : 0);
                // When all pages fit in the display slots, numbering starts at 1; otherwise the
                // window of links starts at the current page.
                int firstPage = this.maxDispNum >= totalPageNum ? 1 : this.currentPage;
                // The upper bound is the last page when all pages fit, else maxDispNum pages
                // counted from firstPage and capped at the last page. With 12 pages, 5 slots and
                // current page 4, links 4 to 8 appear; with 0 records no numbered link appears.
                for (int i = firstPage; i <= (this.maxDispNum >= totalPageNum ? totalPageNum : Math.Min(this.maxDispNum + firstPage - 1, totalPageNum)); i++)
                {
                    // Only the link whose number equals the current page is flagged active.
                    model = new { text = i, url = this.pageURL + i.ToString(), active = i == this.currentPage };
                    this.pages.Add(model);
                }

                // The next link points to the last page once currentPage times pageSize reaches
                // the record count, else to the following page: page 3 of 23 records at 10 per
                // page gives 30 >= 23, so it links to page 3.
                model = new { text = this.nextPageText, url = this.currentPage * this.pageSize >= this.totalRecordNum ? this.pageURL + totalPageNum.ToString() : this.pageURL + (this.currentPage + 1).ToString(), active = false };
                this.pages.Add(model);
                return this.pages;
            }
        }
    }

    /// <summary>
    /// The event details.
    /// </summary>
    public class EventDetails
    {
        /// <summary>
        /// The news manager.
        /// </summary>
        private INewsManager newsManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventDetails" /> class.
        /// </summary>
        public EventDetails()
        {
            // Loads news records for the listing page that a details page refers to.
            this.newsManager = ObjectFactory.GetInstance<INewsManager>();
        }

        /// <summary>
        /// The load view data.
        /// </summary>
        /// <param name="ModuleContext">
        /// The module context.
        /// </param>
        /// <returns>
        /// The <see cref="Dictionary"/>.
        /// </returns>
        public Dictionary<string, object> LoadViewData(ModuleContext ModuleContext)
        {
            Dictionary<string, object> viewData = new Dictionary<string, object>();
            // Splits the request URL into non-empty path segments; the last one identifies the
            // item.
            string[] urlNum = ModuleContext.URL.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // The last segment must start with the four digits that EventList writes:
            // "/events/0042-Launch" gives "0042" and item number 42. A shorter segment makes
            // Substring throw, and non-digits make Convert.ToInt32 throw.
            int itemNum = Convert.ToInt32(urlNum[urlNum.Length - 1].Substring(0, 4));
            // The page is cast to DetailsPage to reach PageDetailsFor, the page whose news list is
            // searched. Only a visible item with the parsed number matches, and the first match
            // wins.
            News news = (from n in this.newsManager.LoadNewsList((ModuleContext.Page as DetailsPage).PageDetailsFor) where n.NewsNum == itemNum && n.Visible select n).FirstOrDefault();
            if (news != null)
            {
                // Details carries only the title, while Event carries the whole record shaped for
                // the view.
                viewData.Add(@"Details", new { title = news.Title });
                viewData.Add(@"Event", new { title = news.Title, shortDesc = news.ShortDesc, description = news.Body, createdDate = news.CreatedDate.ToShortDateString(), num = news.NewsNum });
            }
            else
            {
                // With no match both keys are still present, Details with an empty title and Event
                // as null, so the view can test for the missing item.
                viewData.Add(@"Details", new { title = string.Empty });
                viewData.Add(@"Event", null);
            }

            return viewData;
        }
    }

    /// <summary>
    /// The event photos.
    /// </summary>
    public class EventPhotos
    {
        /// <summary>
        /// The image gallery manager.
        /// </summary>
        private IImageGalleryManager imageGalleryManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventPhotos" /> class.
        /// </summary>
        public EventPhotos()
        {
            this.imageGalleryManager = ObjectFactory.GetInstance<IImageGalleryManager>();
        }

        /// <summary>
        /// The load view data.
        /// </summary>
        /// <param name="ModuleContext">
        /// The module context.
        /// </param>
        /// <returns>
        /// The <see cref="Dictionary"/>.
        /// </returns>
        public Dictionary<string, object> LoadViewData(ModuleContext ModuleContext)
        {
            Dictionary<string, object> viewData = new Dictionary<string, object>();
            // Picks the first gallery whose Page equals the current page; galleries of other pages
            // are ignored.
            ImageGallery imageGallery = this.imageGalleryManager.LoadImageGalleries().Where(i => i.Page == ModuleContext.Page).FirstOrDefault();
            // Loads all images of that gallery, hidden ones included; the loop below filters them.
            IList<GalleryImage> galleryImages = this.imageGalleryManager.LoadGalleryImages(imageGallery);

            int pageSize = Convert.ToInt32(Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PageSize"));
            IList<object> viewDataList = new List<object>();

            foreach (GalleryImage gi in galleryImages)
            {
                if (gi.Visible)
                {
                    // The thumbnail puts the "W200H110" prefix on the file name in the image's
                    // folder, while URL keeps the full image path; both fall back to the
                    // placeholder when there is no image.
                    string thumb = gi.Image != null && gi.Image.ItemGUID != Guid.Empty ? gi.Image.Path.Replace(gi.Image.FileName, string.Empty) + "W200H110" + gi.Image.FileName : "/Content/Upload/noimage.gif";
                    string url = gi.Image != null && gi.Image.ItemGUID != Guid.Empty ? gi.Image.Path : "/Content/Upload/noimage.gif";
                    // Label texts come from the module configuration and are looked up again for
                    // every visible image.
                    string enlargeText = Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "EnlargeText");
                    string createdText = Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "CreatedText");
                    var item = new { Name = gi.Title, Image = thumb, URL = url, createdDate = gi.CreatedDate.ToShortDateString(), enlargeText = enlargeText, createdText = createdText };
                    viewDataList.Add(item);    
                }
            }

            // Pagination follows the same steps as DownloadList: count the visible entries, build
            // the links, then slice out the requested page.
            var param = ModuleContext.ObjParam as IDictionary<string, string>;
            int pageNumber = param.ContainsKey(@"page") ? Convert.ToInt32(param["page"]) : 1;

            int pageSlots = Convert.ToInt32(Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PaginationSize"));
            var pagination = new Pagination(viewDataList.Count, pageSize, pageSlots, ModuleContext.URL + "?page=", Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PaginationPrevText"), Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PaginationNextText"), pageNumber);
            viewData.Add("pagination", pagination.Pages);
            // Page 2 with PageSize 12 skips the first 12 visible images and keeps up to the next
            // 12.
            viewDataList = viewDataList.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();

            viewData.Add("EventPhotos", viewDataList);

            return viewData;
        }
    }

    /// <summary>
    /// The contact.
    /// </summary>
    public class Contact
    {
        /// <summary>
        /// The load view data.
        /// </summary>
        /// <param name="ModuleContext">
        /// The module context.
        /// </param>
        /// <returns>
        /// The view data
        /// </returns>
        public Dictionary<string, object> LoadViewData(ModuleContext ModuleContext)
        {
            // The contact module shows no data and returns an empty dictionary for the view.
            Dictionary<string, object> viewData = new Dictionary<string, object>();
            return viewData;
        }

        /// <summary>
        /// Processes user input
        /// </summary>
        /// <param name="UserPostContext">
        /// User post context
        /// </param>
        /// <returns>
        /// The process user post.
        /// </returns>
        public Dictionary<string, object> ProcessUserPost(UserPostContext UserPostContext)
        {
            // The recipient address comes from the site-wide setting ContactEmail.
            string contactTo = Util.LoadSiteConfigValue("ContactEmail");

            IDictionary<string, string> param = UserPostContext.UserPostData;
            // The posted form must contain Name, Email and Message; a missing key makes the
            // indexer throw before any mail is sent.
            string name = param["Name"];
            string email = param["Email"];
            string message = param["Message"];

            // The subject and body template come from the "Contact" module configuration, not from
            // the post context.
            string title = Util.LoadConfigValue("Contact", "PageModule", "ContactTitle");
            string body = Util.LoadConfigValue("Contact", "PageModule", "EmailBody");
            // The template writes its markup as bracket tags, which are turned into HTML here
            // before any user text is put in.
            body = body.Replace("[h3]", "<h3>").Replace("[/h3]", "</h3>").Replace("[br]", "</br>").Replace("[p]", "<p>").Replace("[/p]", "</p>");
            // User values are HTML-encoded and put in after the tag conversion, so text such as
            // "[p]" or "<b>" typed by a visitor stays literal in the mail.
            body = body.Replace("$Name", System.Net.WebUtility.HtmlEncode(name)).Replace("$Email", System.Net.WebUtility.HtmlEncode(email)).Replace("$Message", System.Net.WebUtility.HtmlEncode(message));
            // Sends the filled body with the configured subject to the ContactEmail address; the
            // visitor's address fills two more arguments.
            Util.SendEmail(contactTo, email, email, title, body, null, true);

            // A post produces no view data, so the caller receives null.
            return null;
        }
    }

    /// <summary>
    /// The event list.
    /// </summary>
    public class EventList
    {
        /// <summary>
        /// The news manager.
        /// </summary>
        private INewsManager newsManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventList" /> class.
        /// </summary>
        public EventList()
        {
            // Resolved at construction, like the other modules, and used here to load the news of
            // the current page.
            this.newsManager = ObjectFactory.GetInstance<INewsManager>();
        }

        /// <summary>
        /// The load view data.
        /// </summary>
        /// <param name="ModuleContext">
        /// The module context.
        /// </param>
        /// <returns>
        /// The <see cref="Dictionary"/>.
        /// </returns>
        public Dictionary<string, object> LoadViewData(ModuleContext ModuleContext)
        {
            Dictionary<string, object> viewData = new Dictionary<string, object>();
            // Loads the news list of the current page; hidden items are filtered in the loop.
            IList<News> news = this.newsManager.LoadNewsList(ModuleContext.Page);
            // PageSize sets both the entries per page that Pagination uses and the size of the
            // slice below.
            int pageSize = Convert.ToInt32(Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PageSize"));
            IList<object> viewDataList = new List<object>();

            foreach (News n in news)
            {
                if (n.Visible)
                {
                    // Uses the same cover thumbnail rule as DownloadList, with the "W200H134"
                    // prefix.
                    string coverImage = n.CoverImage != null && n.CoverImage.ItemGUID != Guid.Empty ? n.CoverImage.Path.Replace(n.CoverImage.FileName, string.Empty) + "W200H134" + n.CoverImage.FileName : "/Content/Upload/noimage.gif";
                    // The item URL is the current URL without trailing slashes, then "/", the
                    // number padded to at least four digits, "-" and the title. URL "/events/"
                    // with NewsNum 42 and title "Launch" gives "/events/0042-Launch", which
                    // EventDetails parses back to 42.
                    string url = ModuleContext.URL.TrimEnd(new char[] { '/' }) + @"/" + n.NewsNum.ToString("D4") + @"-" + n.Title;
                    var item = new { title = n.Title, shortDesc = n.ShortDesc, url = url, CoverImage = coverImage };
                    viewDataList.Add(item);
                }
            }

            var param = ModuleContext.ObjParam as IDictionary<string, string>;
            // The "page" query value picks the page shown, and it defaults to 1 when absent.
            int pageNumber = param.ContainsKey(@"page") ? Convert.ToInt32(param["page"]) : 1;

            int pageSlots = Convert.ToInt32(Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PaginationSize"));
            var pagination = new Pagination(viewDataList.Count, pageSize, pageSlots, ModuleContext.URL + "?page=", Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PaginationPrevText"), Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PaginationNextText"), pageNumber);
            viewData.Add("pagination", pagination.Pages);
            // Cuts the full visible list down to the requested page after Pagination has counted
            // all of it.
            viewDataList = viewDataList.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();

            viewData.Add("EventList", viewDataList);

            return viewData; 
        }
    }

    /// <summary>
    /// The content.
    /// </summary>
    public class Content
    {
        /// <summary>
        /// The module service.
        /// </summary>
        public IModuleService moduleService;

        /// <summary>
        /// The content manager.
        /// </summary>
        public IContentManager contentManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="Content" /> class.
        /// </summary>
        public Content()
        {
            // Both managers are resolved from the StructureMap container at construction.
            this.moduleService = ObjectFactory.GetInstance<IModuleService>();
            this.contentManager = ObjectFactory.GetInstance<IContentManager>();
        }

        /// <summary>
        /// The load view data.
        /// </summary>
        /// <param name="ModuleContext">
        /// The module context.
        /// </param>
        /// <returns>
        /// The <see cref="Dictionary"/>.
        /// </returns>
        public Dictionary<string, object> LoadViewData(ModuleContext ModuleContext)
        {
            Dictionary<string, object> viewData = new Dictionary<string, object>();
            // The entity type is written in full because, inside this class, the simple name
            // Content would refer to this class itself.
            IList<OblaTro.Models.Entities.Module.Content> content = this.contentManager.LoadContents(ModuleContext.Page.Category);
            // Only the first content record of the category is shown; a null or empty list gives a
            // null Content entry.
            viewData.Add("Content", content != null && content.Count > 0 ? content[0] : null);
            return viewData;
        }
    }

    /// <summary>
    /// The bread crumb menu.
    /// </summary>
    public class BreadCrumbMenu
    {
        /// <summary>
        /// The sitemap manager.
        /// </summary>
        private ISitemapManager sitemapManager;

        /// <summary>
        /// The page manager.
        /// </summary>
        private IPageManager pageManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="BreadCrumbMenu" /> class.
        /// </summary>
        public BreadCrumbMenu()
        {
            // Page lookups by name and category lookups by id, both resolved from the container.
            this.sitemapManager = ObjectFactory.GetInstance<ISitemapManager>();
            this.pageManager = ObjectFactory.GetInstance<IPageManager>();
        }

        /// <summary>
        /// The load view data.
        /// </summary>
        /// <param name="ModuleContext">
        /// The module context.
        /// </param>
        /// <returns>
        /// The <see cref="Dictionary"/>.
        /// </returns>
        public Dictionary<string, object> LoadViewData(ModuleContext ModuleContext)
        {
            Dictionary<string, object> viewData = new Dictionary<string, object>();
            string url = ModuleContext.URL;
            // Takes the path segments of the request URL, with empty pieces removed.
            string[] urlPath = url.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // The second segment names the current page for the title: "/about/team/history" gives
            // "team", and a URL with one segment or none gives an empty string.
            string currPage = urlPath.Length > 1 ? urlPath[1] : string.Empty;
            // Drops the last segment and makes the rest into crumbs, so "/about/team/history"
            // yields "about" and "team". With no segments Take gets -1 and returns nothing.
            urlPath = urlPath.Take(urlPath.Length - 1).ToArray();
            IList<object> viewDataList = new List<object>();

            // The homepage crumb always comes first, labelled with its category description and
            // linked to "/".
            Page homepage = this.pageManager.LoadDefaultPage(Util.LoadSiteConfigValue("HomepageName"));
            viewDataList.Add(new { Desc = homepage.Category.Desc, URL = "/" });

            foreach (string path in urlPath)
            {
                // Each segment is looked up as a page name, and its link is rebuilt from the
                // category Node as SubNav does, so the crumb URL follows category names rather
                // than the URL text.
                Page page = this.pageManager.LoadDefaultPage(path);
                string[] node = page.Category.Node.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                string resultURL = "/";
                foreach (string id in node)
                {
                    Category category = this.sitemapManager.LoadCategory(Convert.ToInt32(id));
                    resultURL += category.Name + "/";
                }

                resultURL = resultURL.TrimEnd(new char[] { '/' });

                var item = new { Desc = page.Category.Desc, URL = resultURL };
                viewDataList.Add(item);
            }

            // Only non-details pages get a Details title here; on a details page, EventDetails
            // builds its Details entry from the news title.
            if (!ModuleContext.Page.IsDetailsPage())
            {
                string currpagedesc = currPage;
                // With an empty segment the title stays empty and no page lookup is made.
                if (currPage != string.Empty)
                {
                    currpagedesc = this.pageManager.LoadDefaultPage(currPage).Category.Desc;
                }
                
                viewData.Add("Details", new { title = currpagedesc });
            }

            viewData.Add("BreadCrumbMenu", viewDataList);
            return viewData;
        }
    }

    /// <summary>
    /// The search.
    /// </summary>
    public class Search
    {
        /// <summary>
        /// The download manager.
        /// </summary>
        private IDownloadManager downloadManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="Search" /> class.
        /// </summary>
        public Search()
        {
            this.downloadManager = ObjectFactory.GetInstance<IDownloadManager>();
        }
        
        /// <summary>
        /// The load view data.
        /// </summary>
        /// <param name="ModuleContext">The module context.</param>
        /// <returns>The View Date.</returns>
        public Dictionary<string, object> LoadViewData(ModuleContext ModuleContext)
        {
            Dictionary<string, object> viewData = new Dictionary<string, object>();

            // Reads the search term from the "Keyword" parameter, defaulting to an empty string.
            var param = ModuleContext.ObjParam as Dictionary<string, string>;
            string keyword = param.ContainsKey("Keyword") ? param["Keyword"] : string.Empty;
            // String.Contains is ordinal and case-sensitive, and an empty keyword matches every
            // download, so a search without a term lists all of them. Visibility is checked
            // afterwards.
            IList<OblaTro.Models.Entities.Module.Download> downloads = (from d in this.downloadManager.LoadDownloads() where d.Title.Contains(keyword) || d.ShortDesc.Contains(keyword) select d).ToList();

            // Returns the keyword to the view alongside the results.
            viewData.Add("Keyword", keyword);

            IList<object> viewDataList = new List<object>();

            foreach (OblaTro.Models.Entities.Module.Download download in downloads)
            {
                if (download.Visible)
                {
                    // Uses the same cover thumbnail rule and placeholder as DownloadList.
                    string coverImage = download.CoverImage != null && download.CoverImage.ItemGUID != Guid.Empty ? download.CoverImage.Path.Replace(download.CoverImage.FileName, string.Empty) + "W200H134" + download.CoverImage.FileName : "/Content/Upload/noimage.gif";
                    var item = new { coverImage = coverImage, title = download.Title, fileSize = download.FileSize, fileFormat = download.FileFormat, downloadLink = download.DownloadLink, uploadDate = download.UploadedDate.ToShortDateString(), shortDesc = download.ShortDesc, fileSizeText = Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "FileSizeText"), fileFormatText = Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "FileFormatText"), uploadDateText = Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "UploadDateText"), downloadLinkText = Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "DownloadLink") };

                    viewDataList.Add(item);
                }
            }

            // Pagination follows the same steps as DownloadList, with "page" read from the same
            // parameter map.
            var paramDic = ModuleContext.ObjParam as IDictionary<string, string>;
            int pageSize = Convert.ToInt32(Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PageSize"));
            int pageNumber = paramDic.ContainsKey(@"page") ? Convert.ToInt32(paramDic["page"]) : 1;

            int pageSlots = Convert.ToInt32(Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PaginationSize"));
            var pagination = new Pagination(viewDataList.Count, pageSize, pageSlots, ModuleContext.URL + "?page=", Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PaginationPrevText"), Util.LoadConfigValue(ModuleContext.PageModule.Module.ConfigName, "PageModule", "PaginationNextText"), pageNumber);
            viewData.Add("pagination", pagination.Pages);
            // Keeps only the requested page of matching visible downloads, after Pagination has
            // counted all of them.
            viewDataList = viewDataList.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();

            viewData.Add("Downloads", viewDataList);

            return viewData;
        }
    }
}
