// Stand-in for Xamarin.Auth: the signed-in user's account, a username and its string properties.
using System.Collections.Generic;

namespace Xamarin.Auth
{
    /// <summary>
    /// A user account; Properties carries values such as "id", "access_token" and "expiry".
    /// </summary>
    public class Account
    {
        public Account()
            : this(null, null)
        {
        }

        public Account(string username, IDictionary<string, string> properties = null)
        {
            Username = username;
            Properties = properties == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(properties);
        }

        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}
