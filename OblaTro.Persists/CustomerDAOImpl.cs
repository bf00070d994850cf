/*
 * Exposes GenericNHibernateDAO, closed over Customer with a Guid key, as CustomerDAO and adds no
 * members.
 */
using System;
using OblaTro.Models.Entities.Account;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using NHibernate;
using Lantevik.Generic.Persists.NHibernate;

namespace OblaTro.Persists
{
    public class CustomerDAOImpl : GenericNHibernateDAO<Customer, Guid>, CustomerDAO
    {
    }
}
