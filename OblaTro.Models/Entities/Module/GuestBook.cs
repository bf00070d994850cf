/*
 * A guest book message with the writer's name, email, phone and a Customer link, plus a reply
 * message. ReplyDate is nullable and can stay null, unlike CreatedDate, which always holds a
 * value.
 */
using System;
using OblaTro.Models.Entities.Account;

namespace OblaTro.Models.Entities.Module
{
    public class GuestBook
    {
        public virtual Guid ID { get; set; }
        public virtual string Message { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual string Name { get; set; }
        public virtual string Email { get; set; }
        public virtual string Phone { get; set; }
        public virtual DateTime CreatedDate { get; set; }
        public virtual string ReplyMessage { get; set; }
        public virtual DateTime? ReplyDate { get; set; }
        public virtual bool Visible { get; set; }
    }
}
