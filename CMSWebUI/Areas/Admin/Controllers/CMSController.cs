/*
 * Admin pages and JSON endpoints for four kinds of items: plain content, news, image galleries and
 * downloads. For each kind, a page action fills ViewData with a category tree, a dropdown of
 * categories whose pages use a matching template, and the existing items; the browser then calls
 * the Add, Load, Update and Delete actions, which reply with JSON holding Success and either a
 * model or a Message. Translations are stored beside each item as MultipleLang rows found by
 * module name, key and a match ID, and arrive as form fields named "Module-key-MultipleLangs"
 * whose values read "lang:text". The Update actions delete the matched rows before adding the
 * posted ones, so the form has to resend every translation it wants kept.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Web;
using System.Web.Mvc;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Entities.Item;
using OblaTro.Models.Interface.ServiceInterface;
using StructureMap;
using OblaTro.Util;
using CMSWebUI.Helpers;
using CMS;

namespace CMSWebUI.Areas.Admin.Controllers
{
    public class CMSController : CMSWebUI.Helpers.AdminBaseController
    {
        /// <summary>
        /// Manager and service instances are resolved in the constructor; actions only read these
        /// fields and none of them reassigns one.
        /// </summary>
        private IContentManager contentManager;
        private IPageManager pageManager;
        private ISitemapManager sitemapManager;
        private IMultipleLangManager multipleLangManager;
        private INewsManager newsManager;
        private IImageManager imageManager;
        private IImageGalleryManager imageGalleryManager;
        private IDownloadManager downloadManager;
        private IModuleService moduleService;

        /// <summary>
        /// Each service comes from the StructureMap container, so a missing registration makes the
        /// controller fail to construct before any action runs.
        /// </summary>
        public CMSController()
        {
            contentManager = ObjectFactory.GetInstance<IContentManager>();
            pageManager = ObjectFactory.GetInstance<IPageManager>();
            sitemapManager = ObjectFactory.GetInstance<ISitemapManager>();
            multipleLangManager = ObjectFactory.GetInstance<IMultipleLangManager>();
            newsManager = ObjectFactory.GetInstance<INewsManager>();
            imageManager = ObjectFactory.GetInstance<IImageManager>();
            imageGalleryManager = ObjectFactory.GetInstance<IImageGalleryManager>();
            downloadManager = ObjectFactory.GetInstance<IDownloadManager>();
            moduleService = ObjectFactory.GetInstance<IModuleService>();
        }

        #region Content
        /// <summary>
        /// Content page: a tree of the categories that hold content, a "ContentCategory" dropdown
        /// limited to categories of pages built on a "Content" template, and every content item for
        /// the list.
        /// </summary>
        public ActionResult Index()
        {
            int[] catIds;
            int[] pageCatIds;

            catIds = contentManager.LoadContentCategories().Select(c => c.CatID).ToArray();
            ViewData["Categories_Content"] = WebUIHelper.CategoriesTree("Category", catIds);

            //Render page Dropdownlist
            IList<PageTemplate> pageTemplates = pageManager.LoadPageTemplates("Content");
            IList<Page> pages = new List<Page>();
            // Each template re-queries all pages and keeps those with its TemplateID; results from
            // several templates are concatenated, so one category can show up more than once until
            // the Distinct below.
            foreach (PageTemplate pageTemplate in pageTemplates)
            {
                IList<Page> morePages = pageManager.LoadPages().Where(p => p.PageTemplate.TemplateID.Equals(pageTemplate.TemplateID)).ToList<Page>();
                pages = pages.Concat(morePages).ToList<Page>();
            }

            // Worked example: pages A (template 3, category 10), B (template 5, category 10) and C
            // (template 5, category 12) give pageCatIds {10, 12}, so each category appears once in
            // the dropdown.
            pageCatIds = pages.Select(p => p.Category.CatID).Distinct().ToArray();
            ViewData["DropDown_Pages"] = WebUIHelper.CategoriesDropDownList("ContentCategory", "", pageCatIds);

            ViewData["Contents"] = contentManager.LoadContents();

            return View();
        }

        /// <summary>
        /// ValidateInput(false) lets the HTML body through ASP.NET request validation. The item is
        /// attached to the default page of the category chosen in the "ContentCategory" field,
        /// found by the category's name.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult AddContent(Content Content)
        {
            try
            {
                // A missing "ContentCategory" field reads as null, and Convert.ToInt32 turns null
                // into 0, so the lookup then runs for category 0.
                Category category = sitemapManager.LoadCategory(Convert.ToInt32(Request.Form["ContentCategory"]));
                Page page = pageManager.LoadDefaultPage(category.Name);
                Content.Page = page;
                Content.CreatedDate = DateTime.Now;

                if (WebUIHelper.IsMultipleLanguageEnabled())
                {
                    //Save multiple languages
                    IList<MultipleLang> multipleLangs = new List<MultipleLang>();
                    // Every form key ending in "-MultipleLangs" is picked up, whatever module
                    // prefix it has, and each key can carry several values, one per language.
                    string[] multipleLangKeys = Request.Form.AllKeys.Where(k => k.EndsWith("-MultipleLangs")).ToArray();
                    foreach (string multipleLangKey in multipleLangKeys)
                    {
                        string[] langObjs = Request.Form.GetValues(multipleLangKey);
                        foreach (string langObj in langObjs)
                        {
                            // The key is split on dashes after the suffix is removed:
                            // "Content-Title-MultipleLangs" gives module "Content" and key
                            // "Title"; "Content" alone gives an empty key; "Content-Sub-Title"
                            // keeps only "Sub" as the key.
                            string[] keyObjArray = multipleLangKey.Replace("-MultipleLangs", "").Split('-');
                            string moduleName = keyObjArray[0];
                            string key = keyObjArray.Length > 1 ? keyObjArray[1] : string.Empty;

                            // The split stops at the first colon so the text may itself contain
                            // colons: "en:Time: 10:00" gives lang "en" and content "Time: 10:00".
                            // A value with no colon becomes the lang with empty content.
                            string[] langInfo = langObj.Split(new[] { ':' }, 2);
                            string lang = langInfo[0];
                            string content = langInfo.Length > 1 ? langInfo[1] : string.Empty;

                            MultipleLang multipleLang = new MultipleLang
                            {
                                CreatedDate = DateTime.Now,
                                ModuleName = moduleName,
                                Key = key,
                                Lang = lang,
                                Content = content,
                                MatchID = category.CatID.ToString()
                            };
                            multipleLangs.Add(multipleLang);
                        }
                    }

                    // Both the item and the collected translation rows go to the content manager
                    // in one call; the other modules add their rows through the multiple-language
                    // manager one at a time instead.
                    contentManager.AddContent(Content, multipleLangs);
                }
                else
                {
                    contentManager.AddContent(Content);
                }

                return Json(new { Success = true }, "text/html");
            }
            catch (Exception e)
            {

                // The failure reply joins the exception message and its stack trace with a comma,
                // and is sent with the same text/html content type as the success reply.
                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html");
            }
        }

        /// <summary>
        /// Returns one item for editing together with its translations for Key under module
        /// "Content", matched through the category of the item's page.
        /// </summary>
        [HttpGet]
        public JsonResult LoadContent(Guid ContentGUID, string Key)
        {
            try
            {
                Content content = contentManager.LoadContent(ContentGUID);
                IList<object> langList = new List<object>();
                if (WebUIHelper.IsMultipleLanguageEnabled())
                {
                    int matchId = content.Page.Category.CatID;
                    IList<MultipleLang> langs = multipleLangManager.LoadMultipleLangs(matchId.ToString(), "Content", Key);
                    foreach (MultipleLang lang in langs)
                    {
                        langList.Add(new { lang.Lang, lang.Content });
                    }
                }

                // Category is sent as a new Category holding only CatID, so the JSON carries just
                // the id; CreatedDate is formatted as a short date in the server's current
                // culture.
                return Json(new
                {
                    Success = true,
                    Model = new
                    {
                        content.ContentGUID,
                        content.Title,
                        content.Body,
                        CreatedDate = content.CreatedDate.ToShortDateString(),
                        Category = new Category { CatID = content.Page.Category.CatID },
                        Langs = langList
                    }
                }, "text/html", JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// List rows for the category id given. Unlike the other JSON actions, an exception here is
        /// not turned into a Success=false reply but thrown on to MVC.
        /// </summary>
        [HttpGet]
        public JsonResult LoadContents(int id)
        {
            try
            {
                IList<Content> contents = contentManager.LoadContents(new Category { CatID = id });
                IList<object> contentList = new List<object>();
                foreach (Content c in contents)
                {
                    // The category text shown in each row is the Desc of the category that owns
                    // the item's page.
                    contentList.Add(new { c.Title, c.Page.Category.Desc, c.ContentGUID, c.Visible, CreatedDate = c.CreatedDate.ToShortDateString() });
                }
                return Json(new { Success = true, Contents = contentList }, "text/html", JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        [ValidateInput(false)]
        [HttpPost]
        public JsonResult UpdateContent(Content Content, string MultipleLangKey)
        {
            try
            {
                // The stored item is loaded first and the posted fields are copied onto it by
                // TryUpdateModel; the bound Content parameter is used only for its GUID.
                Content c = contentManager.LoadContent(Content.ContentGUID);
                TryUpdateModel<Content>(c);

                if (WebUIHelper.IsMultipleLanguageEnabled())
                {
                    //Save multiple languages
                    string[] langObjs = Request.Form.GetValues("Content-" + MultipleLangKey + "-MultipleLangs");
                    // Every existing row for this category, module "Content" and key is deleted
                    // before the posted values are added back, so the saved set always equals what
                    // the form sent for that key.
                    IList<MultipleLang> langs = multipleLangManager.LoadMultipleLangs(c.Page.Category.CatID.ToString(), "Content", MultipleLangKey);
                    foreach (MultipleLang lang in langs)
                    {
                        multipleLangManager.DeleteMultipleLang(lang.ID);
                    }

                    // With no posted field for the key, the old rows are still deleted and none
                    // are added in their place.
                    if (langObjs != null)
                    {
                        foreach (string langObj in langObjs)
                        {
                            string[] langInfo = langObj.Split(new[] { ':' }, 2);
                            string lang = langInfo[0];
                            string content = langInfo.Length > 1 ? langInfo[1] : string.Empty;

                            MultipleLang multipleLang = new MultipleLang
                            {
                                CreatedDate = DateTime.Now,
                                MatchID = c.Page.Category.CatID.ToString(),
                                ModuleName = "Content",
                                Key = MultipleLangKey,
                                Content = content,
                                Lang = lang
                            };
                            multipleLangManager.AddMultipleLang(multipleLang);
                        }
                    }
                }

                return Json(new { Success = true }, "text/html");
            }
            catch (Exception e)
            {
                // This failure reply carries only the exception message, without the stack trace
                // the other actions append.
                return Json(new { Success = false, Message = e.Message }, "text/html");
            }
        }

        /// <summary>
        /// Requires the anti-forgery token. Translation rows are removed before the item itself
        /// because their match ID is read from the loaded item's category.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult DeleteContent(Guid ContentGUID, string Key)
        {
            try
            {
                Content content = contentManager.LoadContent(ContentGUID);
                // If no item is found, the translation step is skipped and DeleteContent is still
                // called with the GUID.
                if (WebUIHelper.IsMultipleLanguageEnabled() && content != null)
                {
                    IList<MultipleLang> langs = multipleLangManager.LoadMultipleLangs(content.Page.Category.CatID.ToString(), "Content", Key);
                    foreach (MultipleLang lang in langs)
                    {
                        multipleLangManager.DeleteMultipleLang(lang.ID);
                    }
                }

                contentManager.DeleteContent(ContentGUID);
                return Json(new { Success = true }, "text/html", JsonRequestBehavior.AllowGet);

            }
            catch (Exception e)
            {
                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html", JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

        #region News
        /// <summary>
        /// News page, built like the content page but from "NewsList" templates; the list shows
        /// only those loaded content items that are News.
        /// </summary>
        public ActionResult News()
        {
            int[] catIds;
            int[] pageCatIds;

            catIds = contentManager.LoadContentCategories().Select(c => c.CatID).ToArray();
            ViewData["Categories_News"] = WebUIHelper.CategoriesTree("Category", catIds);

            //Render page Dropdownlist
            IList<PageTemplate> pageTemplates = pageManager.LoadPageTemplates("NewsList");
            IList<Page> pages = new List<Page>();
            foreach (PageTemplate pageTemplate in pageTemplates)
            {
                IList<Page> morePages = pageManager.LoadPages().Where(p => p.PageTemplate.TemplateID.Equals(pageTemplate.TemplateID)).ToList<Page>();
                pages = pages.Concat(morePages).ToList<Page>();
            }

            pageCatIds = pages.Select(p => p.Category.CatID).Distinct().ToArray();
            ViewData["DropDown_Pages"] = WebUIHelper.CategoriesDropDownList("ContentCategory", "", pageCatIds);

            ViewData["NewsList"] = (from c in contentManager.LoadContents() where c is News select c as News).ToList<News>();

            return View();
        }

        /// <summary>
        /// Adds a news item on the default page of the posted category. Its cover image is the
        /// upload whose name equals IsDefaultImage; when no upload matches, the image whose GUID is
        /// configured under NoImageGuid is used.
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult AddNews(News News, string Key, string[] UploadItem, string IsDefaultImage)
        {
            try
            {
                News.CreatedDate = DateTime.Now;
                Category category = sitemapManager.LoadCategory(Convert.ToInt32(Request.Form["ContentCategory"]));
                News.Page = pageManager.LoadDefaultPage(category.Name);

                if (UploadItem != null)
                {
                    // Only the upload that matches IsDefaultImage gets an Image record, and the
                    // loop stops at the first match, so the other upload names are not stored by
                    // this action.
                    foreach (string fileName in UploadItem)
                    {
                        if (IsDefaultImage == fileName)
                        {
                            string uploadPath = MvcApplication.SiteConfigList["UploadFilePath"];
                            Image img = imageManager.AddImage(new Image
                            {
                                ItemGUID = Guid.NewGuid(),
                                CreatedDate = DateTime.Now,
                                FileName = fileName,
                                ItemType = new ItemType { ItemTypeID = 1 },
                                Alt = fileName,
                                Title = fileName,
                                Path = uploadPath + "/" + fileName
                            });
                            News.CoverImage = img;
                            break;
                        }
                    }
                }
                if (News.CoverImage == null)
                {
                    // new Guid throws FormatException if the configured value is not a GUID; the
                    // catch below turns that into a Success=false reply.
                    News.CoverImage = imageManager.LoadImage(new Guid(Util.LoadConfigValue("NewsList", "PageModule", "NoImageGuid")));
                }

                // Translations are added after the save because their MatchID is the GUID of the
                // item the manager returns.
                News addedNews = newsManager.AddNews(News);
                if (WebUIHelper.IsMultipleLanguageEnabled() && Key != null)
                {
                    // Key is a comma-separated list: "Title,ShortDesc" reads the fields
                    // "News-Title-MultipleLangs" and "News-ShortDesc-MultipleLangs"; a key with no
                    // posted field is skipped.
                    string[] keys = Key.Split(',');
                    foreach (string key in keys)
                    {
                        string[] langObjs = Request.Form.GetValues("News-" + key + "-MultipleLangs");
                        foreach (string langObj in langObjs ?? new string[0])
                        {
                            string[] langInfo = langObj.Split(new[] { ':' }, 2);
                            string lang = langInfo[0];
                            string content = langInfo.Length > 1 ? langInfo[1] : string.Empty;

                            MultipleLang multipleLang = new MultipleLang
                            {
                                CreatedDate = DateTime.Now,
                                MatchID = addedNews.ContentGUID.ToString(),
                                ModuleName = "News",
                                Key = key,
                                Content = content,
                                Lang = lang
                            };
                            multipleLangManager.AddMultipleLang(multipleLang);
                        }
                    }
                }
                
                return Json(new { Success = true }, "text/html");
            }
            catch (Exception e)
            {
                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html");
            }
        }

        /// <summary>
        /// Returns one news item with the translations for every key in Key, each tagged with
        /// MultipleLangKey so the client can tell which field it belongs to.
        /// </summary>
        [HttpGet]
        public JsonResult LoadNews(Guid ContentGUID, string Key)
        {
            try
            {
                News news = newsManager.LoadNews(ContentGUID);
                IList<object> langList = new List<object>();
                if (WebUIHelper.IsMultipleLanguageEnabled() && !string.IsNullOrEmpty(Key))
                {
                    string[] keyArray = Key.Split(',');
                    foreach (string key1 in keyArray)
                    {
                        int matchId = news.Page.Category.CatID;
                        IList<MultipleLang> langs = multipleLangManager.LoadMultipleLangs(news.ContentGUID.ToString(), "News", key1);
                        foreach (MultipleLang lang in langs)
                        {
                            langList.Add(new { MultipleLangKey = key1, lang.Lang, lang.Content });
                        }
                    }
                }

                // The cover path is UploadFilePath, a slash, ThumbPrefix, then the file name: with
                // "/Uploads", "t_" and "a.jpg" it is "/Uploads/t_a.jpg". A null cover image ends
                // in the catch below.
                object model = new
                {
                    news.ContentGUID,
                    news.Title,
                    news.Body,
                    CreatedDate = news.CreatedDate.ToShortDateString(),
                    ShortDesc = news.ShortDesc,
                    Category = new Category { CatID = news.Page.Category.CatID },
                    FileName = news.CoverImage.FileName,
                    CoverImage = MvcApplication.SiteConfigList["UploadFilePath"] + "/" + MvcApplication.SiteConfigList["ThumbPrefix"] + news.CoverImage.FileName,
                    Langs = langList
                };

                return Json(new { Success = true, Model = model }, "text/html", JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Finds the category, its default page by the category's name, and the news for that page;
        /// as in LoadContents, errors are thrown on instead of returned as JSON.
        /// </summary>
        [HttpGet]
        public JsonResult LoadNewsList(int id)
        {
            try
            {
                Category cat = sitemapManager.LoadCategory(id);
                Page p = pageManager.LoadDefaultPage(cat.Name);
                IList<News> newsList = newsManager.LoadNewsList(p);
                IList<object> newsListObj = new List<object>();
                foreach (News n in newsList)
                {
                    newsListObj.Add(new { n.Title, RelatedCategory = cat.Desc, n.Visible, CreateDate = n.CreatedDate.ToShortDateString(), n.ContentGUID });
                }

                return Json(new { Success = true, NewsList = newsListObj }, "text/html", JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Requires the anti-forgery token. News translations are matched by the item's GUID, and
        /// only the keys listed in Key are cleared before the item is deleted.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult DeleteNews(Guid ContentGUID, string Key)
        {
            try
            {
                News news = newsManager.LoadNews(ContentGUID);
                if (WebUIHelper.IsMultipleLanguageEnabled() && !string.IsNullOrEmpty(Key))
                {
                    string[] keyArray = Key.Split(',');
                    foreach (string key in keyArray)
                    {
                        IList<MultipleLang> langs = multipleLangManager.LoadMultipleLangs(ContentGUID.ToString(), "News", key);
                        foreach (MultipleLang lang in langs)
                        {
                            multipleLangManager.DeleteMultipleLang(lang.ID);
                        }
                    }
                }

                newsManager.DeleteNews(ContentGUID);
                return Json(new { Success = true }, "text/html", JsonRequestBehavior.AllowGet);

            }
            catch (Exception e)
            {

                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Copies the posted fields onto the stored item; ShortDesc is then set again straight from
        /// the bound parameter. For each key in Key the old rows are deleted and the posted ones
        /// added.
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult UpdateNews(News News, string Key)
        {
            try
            {
                News n = newsManager.LoadNews(News.ContentGUID);
                TryUpdateModel<News>(n);
                n.ShortDesc = News.ShortDesc;

                IList<MultipleLang> langs = new List<MultipleLang>();
                if (WebUIHelper.IsMultipleLanguageEnabled() && !string.IsNullOrEmpty(Key))
                {
                    string[] keyArray = Key.Split(',');
                    foreach (string key in keyArray)
                    {
                        IList<MultipleLang> matchedLangs = multipleLangManager.LoadMultipleLangs(n.ContentGUID.ToString(), "News", key);
                        if (matchedLangs != null)
                        {
                            foreach (MultipleLang lang in matchedLangs)
                            {
                                multipleLangManager.DeleteMultipleLang(lang.ID);
                            }
                        }

                        //Save multiple languages
                        string[] langObjs = Request.Form.GetValues("News-" + key + "-MultipleLangs");
                        if (langObjs != null)
                        {
                            foreach (string langObj in langObjs)
                            {
                                string[] langInfo = langObj.Split(new[] { ':' }, 2);
                                string lang = langInfo[0];
                                string content = langInfo.Length > 1 ? langInfo[1] : string.Empty;

                                MultipleLang multipleLang = new MultipleLang
                                {
                                    CreatedDate = DateTime.Now,
                                    MatchID = n.ContentGUID.ToString(),
                                    ModuleName = "News",
                                    Key = key,
                                    Content = content,
                                    Lang = lang
                                };
                                multipleLangManager.AddMultipleLang(multipleLang);
                            }
                        }

                    }
                }

                return Json(new { Success = true }, "text/html");
            }
            catch (Exception e)
            {
                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html");
            }
        }
        #endregion

        #region ImageGallery
        /// <summary>
        /// Image gallery page; the page templates come from the "PageTemplate"/"ImageGallery"
        /// config values, compared against each page's TemplateID as a string.
        /// </summary>
        public ActionResult Image()
        {
            int[] catIds;
            int[] pageCatIds;

            catIds = contentManager.LoadContentCategories().Select(c => c.CatID).ToArray();
            ViewData["Categories_ImageGallery"] = WebUIHelper.CategoriesTree("Category", catIds);

            //Render page Dropdownlist
            IDictionary<string, string> pageTemplates = Util.LoadConfigValues("PageTemplate", "ImageGallery");
            IList<Page> pages = new List<Page>();
            foreach (var pageTemplate in pageTemplates)
            {
                IList<Page> morePages = pageManager.LoadPages().Where(p => p.PageTemplate.TemplateID.ToString().Equals(pageTemplate.Value)).ToList<Page>();
                pages = pages.Concat(morePages).ToList<Page>();
            }

            pageCatIds = pages.Select(p => p.Category.CatID).Distinct().ToArray();
            ViewData["DropDown_Pages"] = WebUIHelper.CategoriesDropDownList("ContentCategory", "", pageCatIds);

            IList<ImageGallery> imageGalleries = (from c in contentManager.LoadContents() where c is ImageGallery select c as ImageGallery).ToList<ImageGallery>();

            //If multiple image galleries are disable, then render only one gallery
            IList<GalleryImage> galleryImages = new List<GalleryImage>();
            // Unless EnableMultipleImageGalleries is exactly "1", only the first gallery is kept
            // for the view.
            if (!MvcApplication.SiteConfigList["EnableMultipleImageGalleries"].Equals("1"))
            {
                imageGalleries = imageGalleries.Take(1).ToList<ImageGallery>();
            }
            ViewData["ImageGalleries"] = imageGalleries;

            return View();
        }

        /// <summary>
        /// Replaces the image list of an existing gallery, loaded by the posted ContentGUID.
        /// UploadItem is the full list of file names the gallery should hold, in order, and
        /// IsDefaultImage names the one that becomes the cover.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult AddGalleryImages(ImageGallery ImageGallery, string MultipleLangKey, string[] UploadItem, string IsDefaultImage)
        {
            try
            {
                ImageGallery imgGallery = imageGalleryManager.LoadImageGallery(ImageGallery.ContentGUID);
                IDictionary<string, string> imageTitles = new Dictionary<string,string>();
                // Titles arrive as fields named "ImageTitle-" followed by the file name;
                // "ImageTitle-a.jpg" gives the title for a.jpg. Add throws on a repeated file
                // name, which ends in the catch.
                foreach (string key in Request.Form.Keys)
                {
                    if (key.StartsWith("ImageTitle-"))
                    {
                        imageTitles.Add(key.Replace("ImageTitle-", ""), Request.Form[key]);
                    }
                }

                //Remove the existing gallery images, but remain uploaded images
                IList<GalleryImage> existingGalleryImages = imageGalleryManager.LoadGalleryImages(imgGallery);
                // Every existing link is removed. When UploadItem is given, an image not named in
                // it also loses its Image record and its file on disk, and the cover is cleared if
                // it was that image. With UploadItem null, links go but images stay.
                foreach (GalleryImage existingGalleryImage in existingGalleryImages)
                {
                    //Remove the link
                    imageGalleryManager.DeleteGalleryImage(existingGalleryImage.ID);
                    
                    //If unselected, delete the image and file forever
                    if (UploadItem != null && !UploadItem.Contains(existingGalleryImage.Image.FileName))
                    {
                        if (imgGallery.CoverImage != null && imgGallery.CoverImage.ItemGUID == existingGalleryImage.Image.ItemGUID) { imgGallery.CoverImage = null; }
                        imageManager.DeleteImage(existingGalleryImage.Image.ItemGUID);
                        System.IO.File.Delete(Server.MapPath(existingGalleryImage.Image.Path));
                        GC.Collect();
                    }
                }

                if (UploadItem != null)
                {
                    int index = 0;
                    // Each name in UploadItem becomes a new Image record and link, including names
                    // already in the gallery. SortOrder is the position in the list: ["b.jpg",
                    // "a.jpg"] gives b 0 and a 1.
                    foreach (string fileName in UploadItem)
                    {
                        string uploadPath = MvcApplication.SiteConfigList["UploadFilePath"];
                        // GetFileName drops any directory part for FileName and Path ("x/a.jpg"
                        // becomes "a.jpg"), while Alt and Title keep the string as posted.
                        Image img = imageManager.AddImage(new Image
                        {
                            ItemGUID = Guid.NewGuid(),
                            CreatedDate = DateTime.Now,
                            FileName = System.IO.Path.GetFileName(fileName),
                            ItemType = new ItemType { ItemTypeID = 1 },
                            Alt = fileName,
                            Title = fileName,
                            Path = uploadPath + "/" + System.IO.Path.GetFileName(fileName)
                        });

                        // The cover test compares IsDefaultImage with the raw posted string, but
                        // the title lookup below uses the stripped file name.
                        if (IsDefaultImage == fileName) { imgGallery.CoverImage = img; }

                        //Save image galleries
                        imageGalleryManager.AddGalleryImage(new GalleryImage
                        {
                            CreatedDate = DateTime.Now,
                            Image = img,
                            ImageGallery = imgGallery,
                            Title = imageTitles.ContainsKey(img.FileName) ? imageTitles[img.FileName] : string.Empty,
                            SortOrder = index,
                            Visible = true
                        });
                        index++;
                    }
                }

                //Save multiple languages
                if (WebUIHelper.IsMultipleLanguageEnabled() && MultipleLangKey != null)
                {
                    // Gallery translations are matched to the posted gallery GUID; rows are added
                    // here, and unlike the Update actions none are deleted first.
                    string[] keys = MultipleLangKey.Split(',');
                    foreach (string key in keys)
                    {
                        string[] langObjs = Request.Form.GetValues("ImageGallery-" + key + "-MultipleLangs");
                        foreach (string langObj in langObjs ?? new string[0])
                        {
                            string[] langInfo = langObj.Split(new[] { ':' }, 2);
                            string lang = langInfo[0];
                            string content = langInfo.Length > 1 ? langInfo[1] : string.Empty;

                            MultipleLang multipleLang = new MultipleLang
                            {
                                CreatedDate = DateTime.Now,
                                MatchID = ImageGallery.ContentGUID.ToString(),
                                ModuleName = "ImageGallery",
                                Key = key,
                                Content = content,
                                Lang = lang
                            };
                            multipleLangManager.AddMultipleLang(multipleLang);
                        }
                    }
                }

                return Json(new { Success = true }, "text/html");
            }
            catch (Exception e)
            {

                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html");
            }
        }

        /// <summary>
        /// Returns a gallery with its images sorted by SortOrder and the translations for each key
        /// in Key; an unknown GUID gets a Success=false reply with a message instead of an
        /// exception.
        /// </summary>
        [HttpGet]
        public JsonResult LoadImageGallery(Guid ContentGUID, string Key)
        {
            try
            {
                ImageGallery imageGallery = imageGalleryManager.LoadImageGallery(ContentGUID);
                if (imageGallery == null)
                {
                    return Json(new { Success = false, Message = "Not found image gallery!" }, "text/html", JsonRequestBehavior.AllowGet);
                }

                IList<GalleryImage> galleryImages = imageGalleryManager.LoadGalleryImages(imageGallery).OrderBy(i => i.SortOrder).ToList<GalleryImage>();
                IList<object> langList = new List<object>();

                //Render page Dropdownlist
                ViewData["DropDown_Pages"] = WebUIHelper.CategoriesDropDownList("ContentCategory", "required", imageGallery.Page.Category.CatID, imageGallery.Page.Category.CatID);

                if (WebUIHelper.IsMultipleLanguageEnabled() && !string.IsNullOrEmpty(Key))
                {
                    string[] keyArray = Key.Split(',');
                    foreach (string key1 in keyArray)
                    {
                        IList<MultipleLang> langs = multipleLangManager.LoadMultipleLangs(imageGallery.ContentGUID.ToString(), "ImageGallery", key1);
                        foreach (MultipleLang lang in langs)
                        {
                            langList.Add(new { MultipleLangKey = key1, lang.Lang, lang.Content });
                        }
                    }
                }

                // A gallery may have no cover, so FileName and CoverImage fall back to empty
                // strings rather than failing as in LoadNews.
                object model = new
                {
                    imageGallery.ContentGUID,
                    imageGallery.Title,
                    imageGallery.Body,
                    CreatedDate = imageGallery.CreatedDate.ToShortDateString(),
                    Category = new Category { CatID = imageGallery.Page.Category.CatID },
                    FileName = imageGallery.CoverImage != null ? imageGallery.CoverImage.FileName : string.Empty,
                    CoverImage = imageGallery.CoverImage != null ? MvcApplication.SiteConfigList["UploadFilePath"] + "/" + MvcApplication.SiteConfigList["ThumbPrefix"] + imageGallery.CoverImage.FileName : string.Empty,
                    Langs = langList
                };

                IList<object> galleryImageObjs = new List<object>();
                // Thumbnails share one prefix: UploadFilePath, a slash and ThumbPrefix, followed
                // by each image's file name; ImagePath is the stored full path.
                string galleryImagePath = MvcApplication.SiteConfigList["UploadFilePath"] + "/" + MvcApplication.SiteConfigList["ThumbPrefix"];
                foreach (GalleryImage galleryImage in galleryImages)
                {
                    galleryImageObjs.Add(new
                    {
                        galleryImage.ID,
                        galleryImage.Title,
                        ImagePath = galleryImage.Image.Path,
                        ImageThumb = galleryImagePath + galleryImage.Image.FileName,
                        galleryImage.Image.FileName,
                        galleryImage.SortOrder,
                        galleryImage.Visible,
                        CreatedDate = galleryImage.CreatedDate.ToShortDateString()
                    });
                }

                return Json(new { Success = true, Model = model, GalleryImages = galleryImageObjs }, "text/html", JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Requires the anti-forgery token. When Key is given, the gallery has to exist, since the
        /// translation lookup reads its GUID from the loaded record.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult DeleteImageGallery(Guid ContentGUID, string Key)
        {
            try
            {
                ImageGallery imageGallery = imageGalleryManager.LoadImageGallery(ContentGUID);
                if (WebUIHelper.IsMultipleLanguageEnabled() && !string.IsNullOrEmpty(Key))
                {
                    string[] keyArray = Key.Split(',');
                    foreach (string key in keyArray)
                    {
                        IList<MultipleLang> langs = multipleLangManager.LoadMultipleLangs(imageGallery.ContentGUID.ToString(), "ImageGallery", key);
                        foreach (MultipleLang lang in langs)
                        {
                            multipleLangManager.DeleteMultipleLang(lang.ID);
                        }
                    }
                }

                imageGalleryManager.DeleteImageGallery(ContentGUID);
                return Json(new { Success = true }, "text/html", JsonRequestBehavior.AllowGet);

            }
            catch (Exception e)
            {

                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Edits one gallery image, found by ID, through TryUpdateModel. Its translations hang on
        /// the parent gallery's GUID under module "ImageGallery", not on the image itself.
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult UpdateGalleryImage(GalleryImage GalleryImage, string Key)
        {
            try
            {
                GalleryImage gi = imageGalleryManager.LoadGalleryImage(GalleryImage.ID);
                TryUpdateModel<GalleryImage>(gi);

                IList<MultipleLang> langs = new List<MultipleLang>();
                if (WebUIHelper.IsMultipleLanguageEnabled() && !string.IsNullOrEmpty(Key))
                {
                    
                    string[] keyArray = Key.Split(',');
                    foreach (string key in keyArray)
                    {
                        // For each key, the gallery's stored rows are gathered and deleted, and
                        // the posted "ImageGallery-key-MultipleLangs" values are added back.
                        IList<MultipleLang> matchedLangs = multipleLangManager.LoadMultipleLangs(gi.ImageGallery.ContentGUID.ToString(), "ImageGallery", key);
                        if (matchedLangs != null)
                        {
                            langs = langs.Concat(matchedLangs).ToList<MultipleLang>();
                        }

                        foreach (MultipleLang lang in langs)
                        {
                            multipleLangManager.DeleteMultipleLang(lang.ID);
                        }

                        //Save multiple languages
                        string[] langObjs = Request.Form.GetValues("ImageGallery-" + key + "-MultipleLangs");
                        foreach (string langObj in langObjs ?? new string[0])
                        {
                            string[] langInfo = langObj.Split(new[] { ':' }, 2);
                            string lang = langInfo[0];
                            string content = langInfo.Length > 1 ? langInfo[1] : string.Empty;

                            MultipleLang multipleLang = new MultipleLang
                            {
                                CreatedDate = DateTime.Now,
                                MatchID = gi.ImageGallery.ContentGUID.ToString(),
                                ModuleName = "ImageGallery",
                                Key = key,
                                Content = content,
                                Lang = lang
                            };
                            multipleLangManager.AddMultipleLang(multipleLang);
                        }
                    }
                }

                return Json(new { Success = true }, "text/html");
            }
            catch (Exception e)
            {
                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html");
            }
        }
        #endregion

        #region Download
        /// <summary>
        /// Download page; the page templates come from the "PageTemplate"/"Content" config values,
        /// and the list shows only the loaded items that are Download.
        /// </summary>
        public ActionResult Download()
        {
            int[] catIds;
            int[] pageCatIds;

            catIds = contentManager.LoadContentCategories().Select(c => c.CatID).ToArray();
            ViewData["Categories_Download"] = WebUIHelper.CategoriesTree("Category", catIds);

            //Render page Dropdownlist
            IDictionary<string, string> pageTemplates = Util.LoadConfigValues("PageTemplate", "Content");
            IList<Page> pages = new List<Page>();
            foreach (var pageTemplate in pageTemplates)
            {
                IList<Page> morePages = pageManager.LoadPages().Where(p => p.PageTemplate.TemplateID.ToString().Equals(pageTemplate.Value)).ToList<Page>();
                pages = pages.Concat(morePages).ToList<Page>();
            }

            pageCatIds = pages.Select(p => p.Category.CatID).Distinct().ToArray();
            ViewData["DropDown_Pages"] = WebUIHelper.CategoriesDropDownList("ContentCategory", "", pageCatIds);

            ViewData["DownloadList"] = (from c in contentManager.LoadContents() where c is Download select c as Download).ToList<Download>();

            return View();
        }

        /// <summary>
        /// Adds a download built like AddNews: the cover comes from the upload matching
        /// IsDefaultImage, otherwise the image configured as "NoImage" under
        /// "PageTemplate"/"Content". UploadedDate is set to now.
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult AddDownload(Download Download, string Key, string[] UploadItem, string IsDefaultImage)
        {
            try
            {
                Download.CreatedDate = DateTime.Now;
                Category category = sitemapManager.LoadCategory(Convert.ToInt32(Request.Form["ContentCategory"]));
                Download.Page = pageManager.LoadDefaultPage(category.Name);

                if (UploadItem != null)
                {
                    foreach (string fileName in UploadItem)
                    {
                        if (IsDefaultImage == fileName)
                        {
                            string uploadPath = MvcApplication.SiteConfigList["UploadFilePath"];
                            Image img = imageManager.AddImage(new Image
                            {
                                ItemGUID = Guid.NewGuid(),
                                CreatedDate = DateTime.Now,
                                FileName = fileName,
                                ItemType = new ItemType { ItemTypeID = 1 },
                                Alt = fileName,
                                Title = fileName,
                                Path = uploadPath + "/" + fileName
                            });
                            Download.CoverImage = img;
                            break;
                        }
                    }
                }
                if (Download.CoverImage == null)
                {
                    Download.CoverImage = imageManager.LoadImage(new Guid(Util.LoadConfigValue("PageTemplate", "Content", "NoImage")));
                }

                Download.UploadedDate = DateTime.Now;

                // Translations use the GUID of the saved download; keys whose field is missing or
                // empty are skipped.
                Download addedDownload = downloadManager.AddDownload(Download);
                if (WebUIHelper.IsMultipleLanguageEnabled() && Key != null)
                {
                    string[] keys = Key.Split(',');
                    foreach (string key in keys)
                    {
                        string[] langObjs = Request.Form.GetValues("Download-" + key + "-MultipleLangs");
                        if (langObjs != null && langObjs.Length > 0)
                        {
                            foreach (string langObj in langObjs)
                            {
                                string[] langInfo = langObj.Split(new[] { ':' }, 2);
                                string lang = langInfo[0];
                                string content = langInfo.Length > 1 ? langInfo[1] : string.Empty;

                                MultipleLang multipleLang = new MultipleLang
                                {
                                    CreatedDate = DateTime.Now,
                                    MatchID = addedDownload.ContentGUID.ToString(),
                                    ModuleName = "Download",
                                    Key = key,
                                    Content = content,
                                    Lang = lang
                                };
                                multipleLangManager.AddMultipleLang(multipleLang);
                            }
                        }
                    }
                }

                return Json(new { Success = true }, "text/html");
            }
            catch (Exception e)
            {
                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html");
            }
        }

        /// <summary>
        /// Returns a download as LoadNews does, adding FileSize, FileFormat and DownloadLink; the
        /// cover image is read without a null check.
        /// </summary>
        [HttpGet]
        public JsonResult LoadDownload(Guid ContentGUID, string Key)
        {
            try
            {
                Download download = downloadManager.LoadDownload(ContentGUID);
                IList<object> langList = new List<object>();
                if (WebUIHelper.IsMultipleLanguageEnabled() && !string.IsNullOrEmpty(Key))
                {
                    string[] keyArray = Key.Split(',');
                    foreach (string key1 in keyArray)
                    {
                        int matchId = download.Page.Category.CatID;
                        IList<MultipleLang> langs = multipleLangManager.LoadMultipleLangs(download.ContentGUID.ToString(), "Download", key1);
                        foreach (MultipleLang lang in langs)
                        {
                            langList.Add(new { MultipleLangKey = key1, lang.Lang, lang.Content });
                        }
                    }
                }

                object model = new
                {
                    download.ContentGUID,
                    download.Title,
                    download.Body,
                    CreatedDate = download.CreatedDate.ToShortDateString(),
                    ShortDesc = download.ShortDesc,
                    Category = new Category { CatID = download.Page.Category.CatID },
                    FileName = download.CoverImage.FileName,
                    CoverImage = MvcApplication.SiteConfigList["UploadFilePath"] + "/" + MvcApplication.SiteConfigList["ThumbPrefix"] + download.CoverImage.FileName,
                    Langs = langList,
                    download.FileSize,
                    download.FileFormat,
                    download.DownloadLink
                };

                return Json(new { Success = true, Model = model }, "text/html", JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Requires the anti-forgery token. Only the keys in Key have their translations, matched
        /// by the download's GUID, removed before the download itself is deleted.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult DeleteDownload(Guid ContentGUID, string Key)
        {
            try
            {
                Download download = downloadManager.LoadDownload(ContentGUID);
                if (WebUIHelper.IsMultipleLanguageEnabled() && !string.IsNullOrEmpty(Key))
                {
                    string[] keyArray = Key.Split(',');
                    foreach (string key in keyArray)
                    {
                        IList<MultipleLang> langs = multipleLangManager.LoadMultipleLangs(ContentGUID.ToString(), "Download", key);
                        foreach (MultipleLang lang in langs)
                        {
                            multipleLangManager.DeleteMultipleLang(lang.ID);
                        }
                    }
                }

                downloadManager.DeleteDownload(ContentGUID);
                return Json(new { Success = true }, "text/html", JsonRequestBehavior.AllowGet);

            }
            catch (Exception e)
            {

                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Copies the posted fields and ShortDesc onto the stored download and, unlike UpdateNews,
        /// moves it to the default page of the posted ContentCategory; a missing field is read as
        /// category 0.
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult UpdateDownload(Download Download, string Key)
        {
            try
            {
                Download n = downloadManager.LoadDownload(Download.ContentGUID);
                TryUpdateModel<Download>(n);
                n.ShortDesc = Download.ShortDesc;

                Category category = sitemapManager.LoadCategory(Convert.ToInt32(Request.Form["ContentCategory"]));
                n.Page = pageManager.LoadDefaultPage(category.Name);

                IList<MultipleLang> langs = new List<MultipleLang>();
                if (WebUIHelper.IsMultipleLanguageEnabled() && !string.IsNullOrEmpty(Key))
                {
                    string[] keyArray = Key.Split(',');
                    foreach (string key in keyArray)
                    {
                        // For each key, old rows are deleted and the posted ones added, so a key
                        // sent without values ends up with no translations.
                        IList<MultipleLang> matchedLangs = multipleLangManager.LoadMultipleLangs(n.ContentGUID.ToString(), "Download", key);
                        if (matchedLangs != null)
                        {
                            foreach (MultipleLang lang in matchedLangs)
                            {
                                multipleLangManager.DeleteMultipleLang(lang.ID);
                            }
                        }

                        //Save multiple languages
                        string[] langObjs = Request.Form.GetValues("Download-" + key + "-MultipleLangs");
                        if (langObjs != null)
                        {
                            foreach (string langObj in langObjs)
                            {
                                string[] langInfo = langObj.Split(new[] { ':' }, 2);
                                string lang = langInfo[0];
                                string content = langInfo.Length > 1 ? langInfo[1] : string.Empty;

                                MultipleLang multipleLang = new MultipleLang
                                {
                                    CreatedDate = DateTime.Now,
                                    MatchID = n.ContentGUID.ToString(),
                                    ModuleName = "Download",
                                    Key = key,
                                    Content = content,
                                    Lang = lang
                                };
                                multipleLangManager.AddMultipleLang(multipleLang);
                            }
                        }

                    }
                }

                return Json(new { Success = true }, "text/html");
            }
            catch (Exception e)
            {
                return Json(new { Success = false, Message = e.Message + "," + e.StackTrace }, "text/html");
            }
        }
        #endregion
    }
}
