/*
 * Fetches every WatchList entry that belongs to one customer, through an HQL query on the
 * inherited Session.
 */
using System;
using System.Collections.Generic;
using OblaTro.Models.Entities.Account;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using Lantevik.Generic.Persists.NHibernate;

namespace OblaTro.Persists
{
    public class WatchListDAOImpl : GenericNHibernateDAO<WatchList, Guid>, WatchListDAO
    {
        public IList<WatchList> FindByCustomer(Customer customer)
        {
            // SetEntity binds the customer by its identifier; when nothing matches, List returns
            // an empty list rather than null.
            return Session.CreateQuery("select from WatchList w where w.Customer =:Customer").SetEntity("Customer", customer).List<WatchList>();
        }
    }
}
