/*
 * Reads Guid-keyed User entities, adding a query that lists every user.
 */
using System;
using System.Collections.Generic;
using OblaTro.Models.Entities.Account;
using OblaTro.Models.Interface.PersistInterface;
using NHibernate;

namespace OblaTro.Persists
{
    public class UserDAOImpl : GenericNHibernateDAO<User, Guid>, UserDAO
    {
        public UserDAOImpl(IUnitOfWork IUnitOfWork) : base(IUnitOfWork) { }


        public IList<User> FindAllUsers()
        {
            // Newest users come first, by CreatedDate.
            return _IUnitOfWork.Session.CreateQuery("select from User u order by u.CreatedDate desc")
                                       .List<User>();
        }
    }
}
