using System.Linq;

namespace OblaTro.Models.Entities.Module
{
    /// <summary>
    /// ModuleContext is constructed by system according to the operation from user.
    /// Primarily any user's operation goes against a module, that is, modules provides
    /// main functions of the system. For example, if a use is browsing a content, then
    /// the module context of that occasion represents the module ContentDetails that is 
    /// acting on the user's command (browing a content).
    /// Using Module Context, developers can concentrate on what a module should do. And 
    /// not bother with finding out which module is serving the current request.
    /// </summary>
    public class ModuleContext
    {
        /// <summary>
        /// These properties are not virtual because this class is a runtime holder and is not
        /// mapped to the database.
        /// </summary>
        public PageModule PageModule { get; set; }
        public Sitemap.Page Page { get; set; }
        public string URL { get; set; }
        /// <summary>
        /// Untyped extra argument. The consumer must know its real type and cast it.
        /// </summary>
        public object ObjParam { get; set; }
    }
}
