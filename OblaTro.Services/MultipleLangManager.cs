/*
 * Passes language-entry requests straight to the injected IMultipleLangDAO. Deletion is the only
 * step with logic of its own: it loads the entry by ID first and removes it only when one is
 * found.
 */
using System;
using System.Collections.Generic;
using OblaTro.Models.Interface.ServiceInterface;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface.PersistInterface;
namespace OblaTro.Services
{
    public class MultipleLangManager:IMultipleLangManager
    {
        private IMultipleLangDAO multipleLangDAO;

        public MultipleLangManager(IMultipleLangDAO MultipleLangDAO)
        {
            multipleLangDAO = MultipleLangDAO;
        }

        public IList<MultipleLang> LoadMultipleLangs(string MatchID, string ModuleName, string Key)
        {
            // Returns whatever list the DAO finds for the match, module and key, with no further
            // filtering here.
            return multipleLangDAO.FindByModule(MatchID, ModuleName, Key);
        }

        public MultipleLang LoadMultipleLang(string MatchID, string ModuleName, string Key, string Lang)
        {
            // The four-argument FindByModule receives Lang ahead of Key, which is not the order of
            // this method's own parameters.
            return multipleLangDAO.FindByModule(MatchID, ModuleName, Lang, Key);
        }

        public MultipleLang LoadMultipleLang(Guid ID)
        {
            return multipleLangDAO.FindById(ID);
        }

        public void UpdateMultipleLang(MultipleLang multipleLang)
        {
            multipleLangDAO.UpdatePersistent(multipleLang);
        }

        public MultipleLang AddMultipleLang(MultipleLang MultipleLang)
        {
            return multipleLangDAO.MakePersistent(MultipleLang);
        }

        public void DeleteMultipleLang(Guid ID)
        {
            // An unknown ID does nothing here, because the null check skips MakeTransient.
            MultipleLang ml = LoadMultipleLang(ID);
            if (ml != null) multipleLangDAO.MakeTransient(ml);   
        }
    }
}
