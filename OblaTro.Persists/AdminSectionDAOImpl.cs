/*
 * Exposes GenericNHibernateDAO over AdminSection, keyed by int, as AdminSectionDAO, with no
 * members of its own.
 */
using OblaTro.Models.Entities.Admin;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class AdminSectionDAOImpl : GenericNHibernateDAO<AdminSection, int>, OblaTro.Models.Interface.PersistInterface.AdminSectionDAO
    {
    }
}
