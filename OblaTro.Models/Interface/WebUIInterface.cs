using System.Collections.Generic;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Entities.Sitemap;

namespace OblaTro.Models.Interface.WebUIInterface
{
    /// <summary>
    /// A public page: found by address, its modules' data loaded, its modules grouped by container.
    /// </summary>
    public interface ICMSPage
    {
        Page LoadPage(string URL);
        IList<PageModule> LoadPageModules(Page Page);
        void FillPageModulesIntoPageTemplate(PageTemplate PageTemplate);
    }
}
