/*
 * Names an admin action by its action and controller names, under an integer key.
 */
namespace OblaTro.Models.Entities.Admin
{
    public class AdminAction
    {
        public virtual int AdminActionID { get; set; }
        public virtual string ActionName { get; set; }
        public virtual string ControllerName { get; set; }
    }
}
