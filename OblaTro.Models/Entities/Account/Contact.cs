/*
 * Holds one contact's details: a Guid key plus title, name, phone, fax, email and website strings.
 * Every property is virtual and none checks its value.
 */
using System;

namespace OblaTro.Models.Entities.Account
{
    public class Contact
    {
        public virtual Guid ID { get; set; }
        public virtual string Title { get; set; }
        public virtual string Name { get; set; }
        public virtual string Phone { get; set; }
        public virtual string Fax { get; set; }
        public virtual string Email { get; set; }
        public virtual string Website { get; set; }
    }
}
