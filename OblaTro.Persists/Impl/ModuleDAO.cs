/*
 * Gives Guid-keyed Module entities the inherited generic lookups and saves over the unit-of-work
 * session.
 */
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists.Impl
{
    public class ModuleDAO : GenericNHibernateDAO<Module, System.Guid>, IModuleDAO
    {
        public ModuleDAO(IUnitOfWork unitOfWork)
            : base(unitOfWork)
        {
        }
    }
}
