/*
 * Exposes GenericNHibernateDAO over PopularCategory, keyed by Guid, as PopularCategoryDAO.
 */
using System;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class PopularCategoryDAOImpl : GenericNHibernateDAO<PopularCategory, Guid>, PopularCategoryDAO
    {
    }
}
