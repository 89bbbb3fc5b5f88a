using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Essentials;

namespace Common.Xamarin.Forms.Authentication
{
    /// <summary>
    /// The signed-in accounts of a service, kept in the device's secure storage under the
    /// service's id.
    /// </summary>
    public static class SecureStorageAccountStore
    {
        public static IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            var json = SecureStorage.GetAsync(serviceId).GetAwaiter().GetResult();
            return json == null ? Enumerable.Empty<Account>() : JsonConvert.DeserializeObject<List<Account>>(json);
        }

        /// <summary>
        /// The account replaces any stored for the service.
        /// </summary>
        public static void Save(Account account, string serviceId)
        {
            SecureStorage.SetAsync(serviceId, JsonConvert.SerializeObject(new[] { account })).GetAwaiter().GetResult();
        }

        public static void Delete(string serviceId)
        {
            SecureStorage.Remove(serviceId);
        }
    }

    /// <summary>
    /// What the app reads from a stored account.
    /// </summary>
    public static class AccountExtensions
    {
        public static string FullName(this Account account)
        {
            return account?.Properties.TryGetValue("full_name", out var name) == true ? name : null;
        }

        public static bool IsSignedIn(this Account account)
        {
            return account?.Properties.ContainsKey("access_token") == true;
        }

        /// <summary>
        /// An account counts as expired 10 minutes before its token does.
        /// </summary>
        public static bool IsExpired(this Account account)
        {
            if (account == null || !account.Properties.TryGetValue("expiry", out var expiry))
            {
                return true;
            }

            return DateTime.UtcNow.AddMinutes(10) > DateTime.Parse(expiry);
        }
    }
}
