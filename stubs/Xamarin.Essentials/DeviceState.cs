// Stand-in for the phone behind Xamarin.Essentials 1.8.1: the device state that the console start and tests control.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Xamarin.Essentials.Stub
{
    /// <summary>
    /// The phone's state: network, permission answers, location and clipboard.
    /// </summary>
    public static class DeviceState
    {
        private static readonly Dictionary<Type, PermissionStatus> Answers = new Dictionary<Type, PermissionStatus>();
        // The status each permission got when it was last requested, kept with the app's data as the phone keeps it for the app.
        private static readonly KeyValueFile Asked = new KeyValueFile("permissions.json");

        /// <summary>
        /// The phone's way out to the network, for the host to make the default proxy of its HTTP
        /// clients: while there is no network every request is refused.
        /// </summary>
        public static IWebProxy Network { get; } = new NetworkProxy();

        /// <summary>The network reachable now; Internet over WiFi unless switched.</summary>
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        /// <summary>The connections the phone has now.</summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles { get; private set; } = new[] { ConnectionProfile.WiFi };

        /// <summary>Where the phone is; null until set.</summary>
        public static Location Location { get; set; }

        /// <summary>Whether location services are on; when off no location is given.</summary>
        public static bool LocationOn { get; set; } = true;

        /// <summary>The text last copied to the clipboard.</summary>
        public static string ClipboardText { get; internal set; }

        /// <summary>
        /// Switches the network and raises Connectivity.ConnectivityChanged if anything changed.
        /// With no profiles given: WiFi when there is any network, none otherwise.
        /// </summary>
        public static void SetNetwork(NetworkAccess access, params ConnectionProfile[] profiles)
        {
            if (profiles.Length == 0 && access != NetworkAccess.None)
            {
                profiles = new[] { ConnectionProfile.WiFi };
            }
            if (access == NetworkAccess && profiles.SequenceEqual(ConnectionProfiles))
            {
                return;
            }
            NetworkAccess = access;
            ConnectionProfiles = profiles;
            Connectivity.OnChanged(new ConnectivityChangedEventArgs(access, profiles));
        }

        /// <summary>
        /// The answer the user gives for a permission (Granted unless set), and its status once asked;
        /// a permission not asked for yet is Unknown. The status is remembered across starts.
        /// </summary>
        public static void SetPermission<TPermission>(PermissionStatus status)
            where TPermission : Permissions.BasePermission
        {
            lock (Answers)
            {
                Answers[typeof(TPermission)] = status;
            }
        }

        internal static PermissionStatus GetPermission(Type permission, bool request)
        {
            lock (Answers)
            {
                if (request)
                {
                    var answer = Answers.TryGetValue(permission, out var status) ? status : PermissionStatus.Granted;
                    Asked.Set(permission.Name, answer.ToString());
                    return answer;
                }

                var stored = Asked.Get(permission.Name);
                return stored == null ? PermissionStatus.Unknown : (PermissionStatus)Enum.Parse(typeof(PermissionStatus), stored);
            }
        }

        /// <summary>
        /// Back to the defaults: Internet over WiFi, every permission granted when asked, no location, location on,
        /// empty clipboard. Stored preferences, secure storage and permission statuses are kept.
        /// </summary>
        public static void Reset()
        {
            SetNetwork(NetworkAccess.Internet);
            lock (Answers)
            {
                Answers.Clear();
            }
            Location = null;
            LocationOn = true;
            ClipboardText = null;
        }
    }

    /// <summary>
    /// Direct while the phone has a network; otherwise sends every request to a closed local
    /// port, so it fails as a request with no network does.
    /// </summary>
    internal class NetworkProxy : IWebProxy
    {
        public ICredentials Credentials { get; set; }

        public Uri GetProxy(Uri destination) => new Uri("http://127.0.0.1:9");

        public bool IsBypassed(Uri host) => DeviceState.NetworkAccess != NetworkAccess.None;
    }
}
