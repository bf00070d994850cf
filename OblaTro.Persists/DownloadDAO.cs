/*
 * Gives Guid-keyed Download entities the inherited generic lookups and saves over the unit-of-work
 * session.
 */
using System;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class DownloadDAO : GenericNHibernateDAO<Download,Guid>, IDownloadDAO
    {
        public DownloadDAO(IUnitOfWork unitOfWork) : base(unitOfWork)
        { }

    }
}
