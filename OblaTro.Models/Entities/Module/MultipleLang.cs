using System;

namespace OblaTro.Models.Entities.Module
{
    /// <summary>
    /// The text of one key of a module's item (MatchID) in one language.
    /// </summary>
    public class MultipleLang
    {
        public virtual Guid ID { get; set; }
        public virtual string MatchID { get; set; }
        public virtual string ModuleName { get; set; }
        public virtual string Key { get; set; }
        public virtual string Lang { get; set; }
        public virtual string Content { get; set; }
        public virtual DateTime CreatedDate { get; set; }
    }
}
