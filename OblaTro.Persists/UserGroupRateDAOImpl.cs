/*
 * Exposes GenericNHibernateDAO over UserGroupRate as UserGroupRateDAO; unlike most classes here,
 * its key type is string rather than Guid.
 */
using OblaTro.Models.Entities.Account;
using OblaTro.Models.Entities.Admin;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using Lantevik.Generic.Persists.NHibernate;

namespace OblaTro.Persists
{
    public class UserGroupRateDAOImpl : GenericNHibernateDAO<UserGroupRate, string >, UserGroupRateDAO
    {
    }
}
