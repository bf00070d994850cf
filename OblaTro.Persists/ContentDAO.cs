using System;
using System.Collections.Generic;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    /// <summary>
    /// ContentDAO, which call NHibernateGeneric
    /// NHibernate Query Language (HQL)
    /// Specifies queries that could be utilized at runtime
    /// </summary>
    public class ContentDAO : GenericNHibernateDAO<Content, Guid>, IContentDAO
    {
        public ContentDAO(IUnitOfWork IUnitOfWork)
            : base(IUnitOfWork)
        { }


        /// <summary>
        ///  Finds all content categories
        /// </summary>
        /// <returns>A list of categories</returns>
        public IList<Category> FindAllContentCategories()
        {
            // The path c.Page.Category is an inner join, so content without a page or category
            // drops out; distinct returns each shared category once.
            return _IUnitOfWork.Session.CreateQuery("select distinct c.Page.Category from Content c ").List<Category>();
        }
    }


}
