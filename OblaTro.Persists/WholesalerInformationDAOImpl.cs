/*
 * Exposes GenericNHibernateDAO, closed over WholesalerInformation with a Guid key, as
 * WholesalerInformationDAO, with no members of its own.
 */
using System;
using Lantevik.Generic.Persists.NHibernate;
using OblaTro.Models.Entities.Account;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class WholesalerInformationDAOImpl : GenericNHibernateDAO<WholesalerInformation, Guid>, WholesalerInformationDAO
    {
    }
}
