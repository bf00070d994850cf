using System.Collections.Generic;

namespace OblaTro.Util.Validation
{
    /// <summary>
    /// What a visitor posted to a page module: the form's keys and values.
    /// </summary>
    public class UserPostContext
    {
        public IDictionary<string, string> UserPostData { get; set; }
    }
}
