/*
 * Gives the tests the application's StructureMap container, set up once per process, and runs test
 * code the way the site runs a web request. Tests derive from Database, so the constructor runs
 * before any test body. Get, Session and Request all read the same static ObjectFactory, so
 * Session inside a Request callback is that request's unit of work. Request commits when the
 * callback returns, rolls back and rethrows when it throws, and then releases the request-scoped
 * objects in either case.
 */
using System;
using OblaTro.Models.Interface.PersistInterface;
using OblaTro.Persists.Impl;
using StructureMap;
using Xunit;

namespace CMS.Tests
{
    /// <summary>
    /// The container wired as Global.asax wires it (StructureMap.config and NHibernateRegistry) on
    /// the database test.sh made; each Request runs as CurrentSessionModule runs a web request.
    /// </summary>
    public class Database : SiteTest
    {
        private static readonly object sync = new object();
        private static bool initialized;

        public Database()
        {
            lock (sync)
            {
                // The lock and the flag together make Initialize run once per process, however
                // many test instances are constructed and on whatever threads.
                if (initialized) return;
                ObjectFactory.Initialize(x =>
                {
                    x.UseDefaultStructureMapConfigFile = true;
                    x.AddRegistry(new NHibernateRegistry());
                });
                initialized = true;
            }
        }

        public static T Get<T>()
        {
            return ObjectFactory.GetInstance<T>();
        }

        /// <summary>The request's NHibernate session.</summary>
        public static NHibernate.ISession Session
        {
            get { return ObjectFactory.GetInstance<IUnitOfWork>().Session; }
        }

        public static void Request(Action action)
        {
            // The unit of work is fetched before the action runs, so the Session the action reads
            // through the property is this same one.
            IUnitOfWork unitOfWork = ObjectFactory.GetInstance<IUnitOfWork>();
            try
            {
                action();
                unitOfWork.Commit();
            }
            catch
            {
                // A failing action or a failing commit both land here; the rollback keeps
                // half-done changes out of the database, and the rethrow keeps the test failing.
                unitOfWork.Rollback();
                throw;
            }
            finally
            {
                // Runs after both commit and rollback, so objects scoped to this request are
                // released before the next Request starts.
                ObjectFactory.ReleaseAndDisposeAllHttpScopedObjects();
            }
        }

        public static T Request<T>(Func<T> func)
        {
            // The result is captured in a closure so this form reuses the commit and rollback
            // handling; when the action throws, the exception passes through and nothing is
            // returned.
            T result = default(T);
            Request(() => { result = func(); });
            return result;
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection { }
}
