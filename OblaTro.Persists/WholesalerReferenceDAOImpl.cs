/*
 * Binds GenericNHibernateDAO to WholesalerReference entities keyed by Guid and exposes it as
 * WholesalerReferenceDAO, unchanged.
 */
using System;
using OblaTro.Models.Entities.Account;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using Lantevik.Generic.Persists.NHibernate;

namespace OblaTro.Persists
{
    public class WholesalerReferenceDAOImpl : GenericNHibernateDAO<WholesalerReference, Guid>, WholesalerReferenceDAO
    {
    }
}
