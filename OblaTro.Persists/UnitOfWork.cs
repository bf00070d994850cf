/*
 * Wraps one NHibernate session and the transaction opened with it. Construction opens both, Commit
 * flushes and then commits, Rollback undoes the work, and Dispose closes the session.
 */
using OblaTro.Models.Interface.PersistInterface;
using NHibernate;

namespace OblaTro.Persists
{
    public class UnitOfWork : IUnitOfWork
    {
        private readonly ITransaction _tx;

        public ISessionFactory SessionFactory {get;set;}

        public UnitOfWork()
        {
            SessionFactory = StructureMap.ObjectFactory.GetInstance<ISessionFactory>();
            Session = SessionFactory.OpenSession();
            _tx = Session.BeginTransaction();
        }

        public UnitOfWork(ISessionFactory sessionFactory)
        { 
            SessionFactory = sessionFactory;
            Session = SessionFactory.OpenSession();
            _tx = Session.BeginTransaction();
        }

        public ISession Session { get; private set; }

        public void Commit()
        {
            // A transaction that has already been committed or rolled back is no longer active, so
            // a second Commit call does nothing.
            if (_tx.IsActive)
            {
                Session.Flush();
                _tx.Commit(); 
            }
        }

        public void Rollback()
        {
            _tx.Rollback();
        }

        public void Dispose()
        {
            // Session is set to null afterwards, so any DAO that uses this unit of work after
            // Dispose throws a NullReferenceException.
            Session.Close();
            Session = null;
        }
    }
}
