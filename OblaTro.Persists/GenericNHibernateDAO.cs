using System.Collections.Generic;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using NHibernate;
using NHibernate.Criterion;

namespace OblaTro.Persists
{
    /// <summary>
    /// Generic, type safe data access base class.
    /// </summary>
    public abstract class GenericNHibernateDAO<T, ID> : GenericDAO<T, ID>
    {
        /// <summary>
        /// Every DAO built within one web request receives the same request-scoped unit of work, so
        /// their changes share one session and transaction.
        /// </summary>
        public IUnitOfWork _IUnitOfWork;

        public GenericNHibernateDAO(IUnitOfWork IUnitOfWork)
        {
            this._IUnitOfWork = IUnitOfWork;
        }

        /// <summary>
        /// For the DAOs that PersistFactory creates by name: the request's unit of work.
        /// </summary>
        public GenericNHibernateDAO() : this(StructureMap.ObjectFactory.GetInstance<IUnitOfWork>())
        {
        }

        public ISession Session
        {
            get { return _IUnitOfWork.Session; }
        }

        /// <summary>
        /// Finds an entity by it&apos;s id.
        /// <param name="id">
        /// A <see cref="ID"/>
        /// </param>
        /// <returns>
        /// A <see cref="T"/>
        /// </returns>
        public T FindById(ID id)
        {
           // Get reads the row (or the session's copy of it), so a missing row gives null.
           return _IUnitOfWork.Session.Get<T>(id);
        }
        /// <summary>
        /// Finds an entity by it&apos;s id, with lock.
        /// <param name="id">
        /// A <see cref="ID"/>
        /// </param>
        /// <returns>
        /// A <see cref="T"/>
        /// </returns>
        public  T FindByIdAndLock(ID id)
        {
            // LockMode.Upgrade reads the row with a pessimistic update lock, held until the unit
            // of work's transaction commits or rolls back.
            return _IUnitOfWork.Session.Load<T>(id,LockMode.Upgrade);
        }

        /// <summary>
        /// Finds all entities of this type.
        /// </summary>
        /// <returns> A <see cref="IList{T}"/> </returns>
        public IList<T> FindAll()
        {
            return _IUnitOfWork.Session.CreateCriteria(typeof(T)).List<T>();
        }

       
        /// <summary>
        /// Finds all entities of this type, ordered by property.
        /// <param name="propertyName">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="ascending">
        /// A <see cref="System.Boolean"/>
        /// </param>
        /// <returns>
        /// A <see cref="IList{T}"/>
        /// </returns>
        /// </summary>
        public IList<T> FindAllOrderBy(string propertyName, bool ascending)
        {
            // propertyName is a mapped property name, not a column name.
            return _IUnitOfWork.Session.CreateCriteria(typeof(T)).AddOrder(new Order(propertyName, ascending)).List<T>();    
        }


        /// <summary>
        /// Finds all entities of this type, Search by property.
        /// <param name="propertyName">
        /// A <see cref="System.String"/>
        /// </param>
        /// <params name="keyword"> given keyword </params>
        /// <returns>
        /// A <see cref="IList{T}"/>
        /// </returns>
        /// </summary>
        public IList<T> FindAllSearchBy(string propertyName, string keyword)
        {
            // The keyword goes into LIKE unchanged: no wildcards are added, so without a % in it
            // this is an exact match.
            return _IUnitOfWork.Session.CreateCriteria(typeof(T)).Add(Restrictions.Like(propertyName, keyword)).List<T>();         
        }


        /// <summary>
        /// Makes a transient instance persistent.
        /// <param name="entity">
        /// A <see cref="T"/>
        /// </param>
        /// <returns>
        /// A <see cref="T"/>
        /// </returns>
        /// </summary>
        public T MakePersistent(T entity)
        {
            // The identifier is assigned now, but the INSERT may wait until the session is flushed
            // at Commit; the same instance is returned.
            _IUnitOfWork.Session.Save(entity);

            return entity;
        }

        /// <summary>
        /// update persistent entity.
        /// <param name="entity">
        /// A <see cref="T"/>
        /// </param>
        /// </summary>
        public void UpdatePersistent(T entity)
        {
            // Reattaches a detached instance; NHibernate throws if another instance with the same
            // id is already in this session.
            _IUnitOfWork.Session.Update(entity);
        }


        /// <summary>
        /// Makes the given instance transient.
        /// <param name="entity">
        /// A <see cref="T"/>
        /// </param>
        /// </summary>
        public void MakeTransient(T entity)
        {
            // The DELETE is sent when the session is flushed.
            _IUnitOfWork.Session.Delete(entity);
        }
    }
}
