/*
 * Reads News items flagged for the homepage, capped at a count the caller gives.
 */
using System.Collections;
using System.Collections.Generic;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using NHibernate;
using Lantevik.Generic.Persists.NHibernate;

namespace OblaTro.Persists
{
    public class NewsDAOImpl : GenericNHibernateDAO<News, int>, NewsDAO
    {
        public IList<News> LoadHomepageNews(int MaxSize)
        {
            // SetMaxResults caps the rows returned; with no order by, the database decides which
            // rows come back.
            return Session.CreateQuery("select from News n where n.DispOnHomepage = true").SetMaxResults(MaxSize).List<News>();
        }
    }
}
