/*
 * Looks up PageModule entities through the inherited unit-of-work session, adding one query for
 * the modules placed in a given template and container.
 */
using System;
using System.Collections.Generic;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Interface.PersistInterface;
using NHibernate;

namespace OblaTro.Persists.Impl
{
    public class PageModuleDAO : GenericNHibernateDAO<PageModule, Guid>, IPageModuleDAO
    {
        public PageModuleDAO(IUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        public IList<PageModule> FindBy(PageTemplate PageTemplate, PageContainer PageContainer)
        {
            // Both entity conditions must hold. There is no order by, so rows come back in the
            // database's order, and the list is empty if nothing matches.
            return _IUnitOfWork.Session.CreateQuery("select p from PageModule p where p.PageTemplate =:PageTemplate and p.PageContainer = :PageContainer")
                                       .SetEntity("PageTemplate", PageTemplate)
                                       .SetEntity("PageContainer", PageContainer)
                                       .List<PageModule>();
        }
    }
}
