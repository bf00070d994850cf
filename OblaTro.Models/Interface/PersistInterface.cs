/*
 * Declares the data-access contracts. A generic DAO covers one entity type and is keyed by that
 * entity's ID type, and entity-specific interfaces extend it with their own finders. A unit of
 * work exposes one NHibernate session with commit and rollback, and a factory creates a DAO by
 * name. ModuleService, for one, is handed an IModuleDAO and deletes a module by FindById followed
 * by MakeTransient. Keys are int for sections, menus, categories, templates, containers and image
 * sizes, and Guid for the rest.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using OblaTro.Models.Entities.Admin;
using OblaTro.Models.Entities.Item;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Entities.Sitemap;

namespace OblaTro.Models.Interface.PersistInterface
{
    /// <summary>
    /// Data access for one entity type T keyed by ID.
    /// </summary>
    public interface GenericDAO<T, ID>
    {
        T FindById(ID id);
        IList<T> FindAll();
        IList<T> FindAllOrderBy(string propertyName, bool ascending);
        T MakePersistent(T entity);
        void UpdatePersistent(T entity);
        /// <summary>
        /// ModuleService passes what FindById returned here, so a delete takes a loaded entity
        /// rather than an ID.
        /// </summary>
        void MakeTransient(T entity);
    }

    /// <summary>
    /// One session and its transaction, shared by the DAOs of one request.
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        /// <summary>
        /// Being IDisposable, a unit of work fits a using block; the interface leaves to its
        /// implementation what Dispose does with an uncommitted transaction.
        /// </summary>
        ISession Session { get; }
        void Commit();
        void Rollback();
    }

    public interface AdminSectionDAO : GenericDAO<AdminSection, int> { }

    public interface IAdminSectionDAO : GenericDAO<AdminSection, int> { }

    public interface AdminMenuDAO : GenericDAO<AdminMenu, int>
    {
        IList<AdminMenu> ShowAdminMenus(AdminSection AdminSection, string Role);
        IList<AdminMenu> ShowAdminMenus(string ActionName);
    }

    public interface IAdminMenuDAO : AdminMenuDAO { }

    public interface CategoryDAO : GenericDAO<Category, int>
    {
        IList<Category> FindByParentCategory(Category cat);
        IList<Category> FindCategoriesByName(string Name);
        int GetMaxSortOrder(Category cat);
        int GetMaxSortOrder();
        IList<Category> FindCategoriesSortOrderAfter(Category cat);
        IList<Category> FindCategoriesSortOrderAfterWithSameLevel(Category cat);
        IList<Category> FindCategoriesByNode(string Node);
        void DeleteCategoriesByCategory(Category cat);
        IList<Category> FindCategories(int[] CatIDs);
    }

    public interface PopularCategoryDAO : GenericDAO<PopularCategory, Guid> { }

    public interface PageDAO : GenericDAO<Page, Guid>
    {
        Page FindDefaultPage(Category cat);
        Page FindPage(string PageTitle, Category cat);
    }

    public interface DetailsPageDAO : GenericDAO<DetailsPage, Guid> { }

    public interface PageTemplateDAO : GenericDAO<PageTemplate, int> { }

    public interface PageContainerDAO : GenericDAO<PageContainer, int>
    {
        IList<PageContainer> FindPageContainers(PageTemplate PageTemplate);
    }

    public interface IPageModuleDAO : GenericDAO<PageModule, Guid>
    {
        IList<PageModule> FindBy(PageTemplate PageTemplate, PageContainer PageContainer);
    }

    public interface IModuleDAO : GenericDAO<Module, Guid> { }

    public interface ImageDAO : GenericDAO<Image, Guid> { }

    public interface ImageSizeDAO : GenericDAO<ImageSize, int> { }

    /// <summary>
    /// Content is the base class of Download and ImageGallery, which also have their own DAOs
    /// below.
    /// </summary>
    public interface IContentDAO : GenericDAO<Content, Guid>
    {
        IList<Category> FindAllContentCategories();
    }

    public interface INewsDAO : GenericDAO<News, Guid> { }

    public interface IDownloadDAO : GenericDAO<Download, Guid> { }

    public interface IImageGalleryDAO : GenericDAO<ImageGallery, Guid> { }

    public interface IGalleryImageDAO : GenericDAO<GalleryImage, Guid> { }

    public interface IMultipleLangDAO : GenericDAO<MultipleLang, Guid>
    {
        IList<MultipleLang> FindByModule(string MatchID, string ModuleName, string Key);
        /// <summary>
        /// This overload takes Lang before Key, while IMultipleLangManager.LoadMultipleLang takes
        /// Key before Lang; all are strings, so swapping them still compiles.
        /// </summary>
        MultipleLang FindByModule(string MatchID, string ModuleName, string Lang, string Key);
    }

    /// <summary>
    /// Creates a DAO by the name the DAOFactory file gives it.
    /// </summary>
    public interface IPersistFactory
    {
        /// <summary>
        /// Returns object, so the caller casts the result to the DAO interface it expects.
        /// </summary>
        object Create(string PersistName);
    }
}
