/*
 * Describes a module of the system: its Guid key, name, description, path, version, allowed roles,
 * configuration name, image, type and handler string. The constructors set either only the key, or
 * the descriptive fields plus CreatedDate, and one overload also sets IsCoreModule. Every other
 * field stays at its default until assigned.
 */
using System;

namespace OblaTro.Models.Entities.Module
{
    public class Module
    {
        public virtual Guid ModuleGUID { get; set; }
        public virtual string Name { get; set; }
        public virtual string Desc { get; set; }
        public virtual string Path { get; set; }
        /// <summary>
        /// 更新時不要更改此項。
        /// </summary>
        public virtual bool IsCoreModule { get; set; }
        public virtual DateTime CreatedDate { get; set; }
        public virtual string AuthorizeRoles { get; set; }
        public virtual string Version { get; set; }
        public virtual bool IsConfigurable { get; set; }
        public virtual string ConfigName { get; set; }
        /// <summary>
        /// This Image is the class from the Item namespace.
        /// </summary>
        public virtual Item.Image ModuleImage { get; set; }
        public virtual ModuleType ModuleType { get; set; }
        public virtual string ModuleHandler { get; set; }

        public Module() { }

        public Module(Guid ModuleGUID)
        {
            this.ModuleGUID = ModuleGUID;
        }

        /// <summary>
        /// IsCoreModule stays false with this overload; use the six-argument constructor to mark a
        /// core module.
        /// </summary>
        public Module(string Name, string Desc, string Path, DateTime CreatedDate, string Version)
        {
            this.Name = Name;
            this.Desc = Desc;
            this.Path = Path;
            this.CreatedDate = CreatedDate;
            this.Version = Version;
        }

        public Module(string Name, string Desc, string Path, bool IsCoreModule, DateTime CreatedDate, string Version)
        {
            this.Name = Name;
            this.Desc = Desc;
            this.Path = Path;
            this.IsCoreModule = IsCoreModule;
            this.CreatedDate = CreatedDate;
            this.Version = Version;
        }
    }
}
