/*
 * Declares the service contracts over the DAOs: admin and front-end facades, a manager for each
 * kind of content or item, page and sitemap managers, and the module service. Several overlap,
 * loading pages, templates and categories through more than one interface with matching
 * signatures. IModuleService is implemented by ModuleService, which forwards module records to its
 * IModuleDAO and hands page-module data to handler classes found by name through reflection.
 */
using System;
using System.Collections.Generic;
using OblaTro.Models.Entities.Admin;
using OblaTro.Models.Entities.Item;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Entities.Sitemap;

namespace OblaTro.Models.Interface.ServiceInterface
{
    /// <summary>
    /// UpdateCategory and AddCategoryWithDefaultPage here take an int[] PopularCategories that the
    /// ISitemapManager methods of the same names lack.
    /// </summary>
    public interface IAdminService
    {
        IList<AdminSection> ShowAdminSections(string Role);
        IList<AdminMenu> ShowAdminMenus(AdminSection AdminSection, string Role);
        Category AddCategory(Category cat);
        Page AddPage(Page page);
        void DeleteCategory(Category cat);
        void DeletePage(Page page);
        void UpdateCategory(Category cat, Page page, int[] PopularCategories);
        void UpdatePage(Page page);
        IList<Category> LoadTopLevelCategories();
        IList<Category> LoadCategoriesByParentCategory(Category cat);
        IList<PageTemplate> LoadPageTemplates();
        bool IsCategoryNameExist(string Name);
        void AddCategoryWithDefaultPage(Category cat, Page page, int[] PopularCategories);
        Category LoadCategory(int CatID);
        void ResortCategory(int CatID,int Ref_CatID,int SortDirection);
        void DeleteCategory(int CatID);
        Page LoadPage(Guid PageGUID);
        IList<AdminMenu> ShowAdminMenus(string ActionName);
        bool IsCurrentAdminSection(string AdminSectionActionName, string PageActionName);
        IList<Page> LoadPages(Category cat);
        IList<Page> LoadPages();
        IList<Category> LoadCategories();
    }

    /// <summary>
    /// The front end finds pages by category name and page title strings, where IAdminService loads
    /// a page by its Guid; both load a category by its int ID.
    /// </summary>
    public interface IFrontEndService
    {
        Page LoadDefaultPage(string CatName);
        IList<PageContainer> LoadPageContainers(PageTemplate PageTemplate);
        IList<Category> LoadTopLevelMenus();
        Page LoadPage(string PageTitle, string CatName);
        IList<Category> LoadCategories(int[] CatIDs);
        Category LoadCategory(int CatID);
    }

    public interface IContentManager
    {
        IList<Content> LoadContents();
        IList<Content> LoadContents(Category Category);
        Content LoadContent(Guid ContentGUID);
        void AddContent(Content Content);
        void DeleteContent(Guid ContentGUID);
        void UpdateContent(Content Content);
        IList<Category> LoadContentCategories();
        /// <summary>
        /// Alongside the content, this overload also takes its per-language texts, each a
        /// MultipleLang row with MatchID, module name, key and language.
        /// </summary>
        void AddContent(Content Content, IList<MultipleLang> MultipleLangs);
    }

    /// <summary>
    /// Download derives from Content, so its loads and deletes take a ContentGUID, the same key
    /// IContentManager uses.
    /// </summary>
    public interface IDownloadManager
    {
        Download AddDownload(Download Download);
        Download LoadDownload(Guid ContentGUID);
        IList<Download> LoadDownloads();
        IList<Download> LoadDownloads(Category cat);
        void UpdateDownload(Download Download);
        void DeleteDownload(Guid ContentGUID);
    }

    public interface IImageGalleryManager
    {
        ImageGallery LoadImageGallery(Guid ID);
        IList<ImageGallery> LoadImageGalleries();
        void UpdateImageGallery(ImageGallery ImageGallery);
        ImageGallery AddImageGallery(ImageGallery ImageGallery);
        void DeleteImageGallery(Guid ID);
        GalleryImage LoadGalleryImage(Guid ID);
        /// <summary>
        /// GalleryImage carries SortOrder and Visible; the signature does not promise that this
        /// list is ordered by the one or filtered by the other.
        /// </summary>
        IList<GalleryImage> LoadGalleryImages(ImageGallery ImageGallery);
        void UpdateGalleryImage(GalleryImage GalleryImage);
        GalleryImage AddGalleryImage(GalleryImage GalleryImage);
        void DeleteGalleryImage(Guid ID);
    }

    public interface IImageManager
    {
        Image AddImage(Image Image);
        void DeleteImage(Guid ItemGUID);
        IList<Image> LoadImages();
        Image LoadImage(Guid ItemGUID);
        IList<ImageSize> LoadImageSizes();
        ImageSize LoadImageSize(int ImageSizeID);
    }

    public interface IMultipleLangManager
    {
        IList<MultipleLang> LoadMultipleLangs(string MatchID, string ModuleName, string Key);
        /// <summary>
        /// Key comes before Lang here but after it in IMultipleLangDAO.FindByModule, so arguments
        /// cannot be forwarded in the order received.
        /// </summary>
        MultipleLang LoadMultipleLang(string MatchID, string ModuleName, string Key, string Lang);
        MultipleLang LoadMultipleLang(Guid ID);
        void UpdateMultipleLang(MultipleLang multipleLang);
        MultipleLang AddMultipleLang(MultipleLang MultipleLang);
        void DeleteMultipleLang(Guid ID);
    }

    public interface INewsManager
    {
        News AddNews(News News);
        News LoadNews(Guid ID);
        IList<News> LoadNewsList();
        IList<News> LoadNewsList(Page page);
        void UpdateNews(News News);
        void DeleteNews(Guid ID);
    }

    /// <summary>
    /// Pages, details pages and page modules are keyed by Guid, templates and containers by int,
    /// matching their DAOs; DeletePage, DeleteDetailsPage and DeletePageTemplate take the entity,
    /// DeletePageContainer and DeletePageModule an ID.
    /// </summary>
    public interface IPageManager
    {
        IList<Page> LoadPages();
        Page LoadDefaultPage(string CatName);
        IList<Page> LoadPages(Category cat);
        Page LoadPage(Guid PageGUID);
        Page LoadPage(string PageTitle, string CatName);
        Page AddPage(Page page);
        void UpdatePage(Page page);
        void DeletePage(Page page);
        IList<PageContainer> LoadPageContainers(PageTemplate PageTemplate);
        IList<PageTemplate> LoadPageTemplates();
        DetailsPage AddDetailsPage(DetailsPage DetailsPage);
        IList<DetailsPage> LoadDetailsPages();
        DetailsPage LoadDetailsPage(Guid ID);
        void UpdateDetailsPage(DetailsPage DetailsPage);
        void DeleteDetailsPage(DetailsPage DetailsPage);
        IList<PageTemplate> LoadPageTemplates(string ModuleName);
        PageTemplate LoadPageTemplate(int TemplateID);
        void DeletePageContainer(int PageContainerID);
        PageContainer AddPageContainer(PageContainer PageContainer);
        void UpdatePageTemplate(PageTemplate PageTemplate);
        PageTemplate AddPageTemplate(PageTemplate PageTemplate);
        void DeletePageTemplate(PageTemplate PageTemplate);
        PageModule AddPageModule(PageModule PageModule);
        void UpdatePageModule(PageModule PageModule);
        void DeletePageModule(Guid ID);
        PageModule LoadPageModule(Guid ID);
        IList<PageModule> LoadPageModules();
        PageContainer LoadPageContainer(int PageContainerID);
        IList<PageModule> LoadPageModules(PageTemplate PageTemplate, PageContainer PageContainer);
    }

    public interface ISitemapManager
    {
        Category AddCategory(Category cat);
        void UpdateCategory(Category cat, Page page);
        void DeleteCategory(Category cat);
        Category LoadCategory(int CatID);
        IList<Category> LoadCategories();
        IList<Category> LoadTopLevelCategories();
        IList<Category> LoadCategoriesByParentCategory(Category cat);
        bool IsCategoryNameExist(string Name);
        void AddCategoryWithDefaultPage(Category cat, Page page);
        void ResortCategory(int CatID, int Ref_CatID, int SortDirection);
        void DeleteCategory(int CatID);
        /// <summary>
        /// This overload also takes MultipleLang rows, the per-language texts, along with the
        /// category and its page.
        /// </summary>
        void AddCategoryWithDefaultPage(Category cat, Page page, IList<MultipleLang> multipleLangs);
    }

    /// <summary>
    /// Modules and the page modules' data, handed to the module handlers of the plug-in.
    /// </summary>
    public interface IModuleService
    {
        IList<Module> LoadModules();
        Module LoadModule(Guid ModuleGUID);
        void AddModule(Module Module);
        /// <summary>
        /// ModuleService loads the module by this GUID and passes the result to the DAO's
        /// MakeTransient.
        /// </summary>
        void DeleteModule(Guid ModuleGUID);
        /// <summary>
        /// In ModuleService, a page module whose Module has an empty ModuleHandler yields an empty
        /// Dictionary&lt;string, object&gt;. Otherwise a ModuleContext carrying PageModule, Page,
        /// URL and FormKeys (as ObjParam) goes to the handler's LoadViewData, and its return value
        /// comes back as is. If no loaded assembly has that handler class with that method, the
        /// call raises ArgumentException. An exception thrown inside the handler is rethrown as
        /// itself, with its stack, rather than wrapped.
        /// </summary>
        object LoadModuleData(PageModule PageModule, Page Page, string URL, IDictionary<string, string> FormKeys);
        /// <summary>
        /// In ModuleService, type is the handler's full class name, looked up the same way, and the
        /// handler gets only a UserPostContext holding FormKeys, so URL is not passed on. A new
        /// handler instance is created for each call, so instance state does not carry over between
        /// posts.
        /// </summary>
        void ProcessUserPost(string type, string URL, IDictionary<string, string> FormKeys);
    }
}
