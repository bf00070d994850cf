/*
 * Registers NHibernate with StructureMap: one Configuration and one session factory, built from
 * the default configuration, for the whole process, and one UnitOfWork per HTTP request.
 */
using OblaTro.Models.Interface.PersistInterface;
using NHibernate;
using NHibernate.Cfg;
using StructureMap.Configuration.DSL;

namespace OblaTro.Persists.Impl
{
    public class NHibernateRegistry : Registry
    {
        public NHibernateRegistry()
        {
            Configuration cfg = new Configuration();
            cfg.Configure();
            ISessionFactory factory = cfg.BuildSessionFactory();
            
            For<Configuration>().Singleton().TheDefault.IsThis(cfg);
            For<ISessionFactory>().Singleton().TheDefault.IsThis(factory);
            // Every DAO resolved within one request therefore shares one session and one
            // transaction.
            For<IUnitOfWork>().HttpContextScoped().TheDefaultIsConcreteType<UnitOfWork>();
        }
    }
}
