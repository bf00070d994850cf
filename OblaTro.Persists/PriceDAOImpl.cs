/*
 * Binds GenericNHibernateDAO to Price entities keyed by Guid and exposes it as PriceDAO.
 */
using System;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using Lantevik.Generic.Persists.NHibernate;

namespace OblaTro.Persists
{
    public class PriceDAOImpl : GenericNHibernateDAO<Price, Guid>, PriceDAO
    {
    }
}
