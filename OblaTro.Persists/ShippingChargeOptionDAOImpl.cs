/*
 * Exposes GenericNHibernateDAO, closed over ShippingChargeOption with a Guid key, as
 * ShippingChargeOptionDAO, unchanged.
 */
using System;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using Lantevik.Generic.Persists.NHibernate;

namespace OblaTro.Persists
{
    public class ShippingChargeOptionDAOImpl : GenericNHibernateDAO<ShippingChargeOption, Guid>, ShippingChargeOptionDAO
    {
    }
}
