/*
 * Reads int-keyed PageContainer entities and adds a query for all containers of one PageTemplate,
 * matched by entity and returned unordered.
 */
using System.Collections.Generic;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class PageContainerDAOImpl : GenericNHibernateDAO<PageContainer,int>,PageContainerDAO
    {
        public PageContainerDAOImpl(IUnitOfWork IUnitOfWork) : base(IUnitOfWork) { }
        /// <summary>
        /// Through the parameterless base constructor, the unit of work comes from StructureMap's
        /// ObjectFactory.
        /// </summary>
        public PageContainerDAOImpl() { }

        public IList<PageContainer> FindPageContainers(PageTemplate PageTemplate)
        {
            return _IUnitOfWork.Session.CreateQuery("select from PageContainer pc where pc.PageTemplate =:PageTemplate")
                                        .SetEntity("PageTemplate", PageTemplate)
                                        .List<PageContainer>();
        }
    }
}
