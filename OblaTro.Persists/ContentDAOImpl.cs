/*
 * Binds GenericNHibernateDAO to Content entities with a Guid key and exposes it as ContentDAO,
 * unchanged.
 */
using System;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using Lantevik.Generic.Persists.NHibernate;

namespace OblaTro.Persists
{
    public class ContentDAOImpl : GenericNHibernateDAO<Content, Guid>, ContentDAO
    {
    }
}
