/*
 * Binds GenericNHibernateDAO to Shipping entities keyed by Guid and exposes it as ShippingDAO,
 * unchanged.
 */
using System;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using Lantevik.Generic.Persists.NHibernate;

namespace OblaTro.Persists
{
    public class ShippingDAOImpl : GenericNHibernateDAO<Shipping, Guid>, ShippingDAO
    {
    }
}
