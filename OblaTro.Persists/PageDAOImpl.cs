/*
 * Reads Guid-keyed Page entities and finds one page in a category by title, where a category's
 * default page is the one titled with the category's name.
 */
using System;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using NHibernate;

namespace OblaTro.Persists
{
    public class PageDAOImpl : GenericNHibernateDAO<Page, Guid>, PageDAO
    {
        public PageDAOImpl(IUnitOfWork IUnitOfWork) : base(IUnitOfWork) { }
        /// <summary>
        /// Through the parameterless base constructor, the unit of work comes from StructureMap's
        /// ObjectFactory.
        /// </summary>
        public PageDAOImpl() { }

        /// <summary>
        /// find default page within a given category
        /// </summary>
        /// <param name="cat">Category cat</param>
        /// <returns>the default page</returns>
        public Page FindDefaultPage(Category cat)
        {
            // Matches on both the category and its Name. SetMaxResults(1) keeps UniqueResult from
            // failing on duplicate titles, and null is returned if nothing matches.
            return _IUnitOfWork.Session.CreateQuery("select from Page p where p.Category =:Category and Title =:CatName")
                                        .SetEntity("Category", cat)
                                        .SetString("CatName", cat.Name)
                                        .SetMaxResults(1)
                                        .UniqueResult<Page>();
        }

        public Page FindPage(string PageTitle, Category cat)
        {
            // Same lookup as FindDefaultPage, but with a title given by the caller. With several
            // matches, the page returned is not fixed, since there is no ordering.
            return _IUnitOfWork.Session.CreateQuery("select from Page p where p.Category =:Category and p.Title = :PageTitle")
                                        .SetEntity("Category", cat)
                                        .SetString("PageTitle", PageTitle)
                                        .SetMaxResults(1)
                                        .UniqueResult<Page>();
        }
    }
}
