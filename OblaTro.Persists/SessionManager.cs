using NHibernate;
using NHibernate.Cfg;

namespace OblaTro.Persists
{
    /// <summary>
    /// An options class for stuffing a web-context AND a windows-form context session under the same implementation
    /// 
    /// This implementation maintains a static session factory, which should be reset by the consuming client or
    /// garbage collected as the context changes (ie. this will NOT work where some middle tier will hold onto a reference
    /// for a sufficiently long time.)
    /// </summary>
    public class SessionManager
    {
        private static readonly object lockObj = new object();
        private static ISession _session = null;
        /// <summary>
        /// This factory is built from its own Configuration and is separate from the one
        /// NHibernateRegistry registers, so its sessions are not the unit of work's.
        /// </summary>
        private static ISessionFactory _sessionFactory;

        public static ISessionFactory SessionFactory
        {
            get
            {
                // The first check skips the lock once the factory exists; the second stops two
                // threads that waited on the lock from both building one.
                if (_sessionFactory == null)
                {
                    lock (lockObj)
                    {
                        if (_sessionFactory == null)
                        {
                            Configuration config = new Configuration();
                            config.Configure();
                            _sessionFactory = config.BuildSessionFactory();
                        }
                    }
                }
                return _sessionFactory;
            }
        } 

        public static ISession CurrentSession
        {
            // GetCurrentSession needs a current-session context configured and a session bound to
            // it; otherwise NHibernate throws.
            get { return SessionManager.SessionFactory.GetCurrentSession(); }
        } 

        public static ISession GetSession()
        {
            return SessionManager.SessionFactory.GetCurrentSession();
             
        }

        public static void CloseSessionFactory()
        {
            if (SessionFactory != null)
            {
                SessionFactory.Close();
                _sessionFactory = null;
            }
        }
    }
}
