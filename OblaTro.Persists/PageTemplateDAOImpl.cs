/*
 * Gives int-keyed PageTemplate entities the inherited generic access; the parameterless
 * constructor takes its unit of work from StructureMap.
 */
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class PageTemplateDAOImpl : GenericNHibernateDAO<PageTemplate,int>,PageTemplateDAO
    {
        public PageTemplateDAOImpl(IUnitOfWork IUnitOfWork) : base(IUnitOfWork) { }
        public PageTemplateDAOImpl() { }
    }
}
