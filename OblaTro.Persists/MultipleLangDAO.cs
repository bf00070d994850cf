/*
 * Reads MultipleLang entries that tie a Key to a MatchID and a ModuleName. One overload returns
 * the entries for every Lang, and the other returns the single entry for one Lang.
 */
using System;
using System.Collections.Generic;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Persists
{
    public class MultipleLangDAO : GenericNHibernateDAO<MultipleLang, Guid>, IMultipleLangDAO
    {
        public MultipleLangDAO(IUnitOfWork IUnitOfWork) : base(IUnitOfWork) { }

        /// <summary>
        /// Lang is not filtered, so the list holds one entry per stored language for this key, or
        /// is empty.
        /// </summary>
        public IList<MultipleLang> FindByModule(string MatchID, string ModuleName, string Key)
        {
            return _IUnitOfWork.Session.CreateQuery("select from MultipleLang m where m.MatchID = :MatchID and m.ModuleName = :ModuleName and m.Key = :Key")
                                       .SetString("MatchID", MatchID)
                                       .SetString("ModuleName", ModuleName)
                                       .SetString("Key", Key)
                                       .List<MultipleLang>();
        }
        
        public MultipleLang FindByModule(string MatchID, string ModuleName, string Lang, string Key)
        {
            // SetMaxResults(1) limits the query to one row, so UniqueResult does not fail when
            // duplicates exist. It returns one of them, chosen by the database since there is no
            // ordering, or null when nothing matches.
            return _IUnitOfWork.Session.CreateQuery("select from MultipleLang m where m.MatchID = :MatchID and m.ModuleName = :ModuleName and m.Lang = :Lang and m.Key = :Key")
                                       .SetString("MatchID", MatchID)
                                       .SetString("ModuleName", ModuleName)
                                       .SetString("Lang", Lang)
                                       .SetString("Key", Key)
                                       .SetMaxResults(1)
                                       .UniqueResult<MultipleLang>();
        }
    }
}
