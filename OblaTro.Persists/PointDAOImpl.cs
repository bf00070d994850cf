/*
 * Exposes GenericNHibernateDAO over Point, keyed by Guid, as PointDAO, adding nothing.
 */
using System;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using Lantevik.Generic.Persists.NHibernate;

namespace OblaTro.Persists
{
    public class PointDAOImpl : GenericNHibernateDAO<Point, Guid>, PointDAO
    {
    }
}
