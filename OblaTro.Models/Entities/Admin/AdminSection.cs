/*
 * Groups admin menus into a section with a name, description, action, sort order and a set of
 * AdminMenus. The constructors build an empty section, a key-only reference by ID, or a section
 * with a name and description. None of them creates the AdminMenus set, so it stays null until
 * assigned.
 */
using System.Collections.Generic;
using Iesi.Collections.Generic;

namespace OblaTro.Models.Entities.Admin
{
    public class AdminSection
    {
        public virtual int ID { get; set; }
        public virtual string Name { get; set; }
        public virtual string Desc { get; set; }
        public virtual string ActionName { get; set; }
        public virtual ISet<AdminMenu> AdminMenus { get; set; }
        public virtual int SortOrder { get; set; }

        public AdminSection() 
        { }

        public AdminSection(int ID)
        {
            this.ID = ID;
        }

        public AdminSection(string Name, string Desc)
        {
            this.Name = Name;
            this.Desc = Desc;
        }
    }
}
