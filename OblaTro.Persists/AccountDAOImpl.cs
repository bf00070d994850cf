/*
 * Exposes GenericNHibernateDAO, closed over Account with a Guid key, as AccountDAO and adds no
 * members.
 */
using System;
using OblaTro.Models.Entities.Account;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using Lantevik.Generic.Persists.NHibernate;

namespace OblaTro.Persists
{
    public class AccountDAOImpl : GenericNHibernateDAO<Account, Guid>, AccountDAO
    { }
}
