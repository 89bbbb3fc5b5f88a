// Stand-in for Xamarin.Essentials 1.8.1 Connectivity: reports the network that Stub.DeviceState holds.
using System;
using System.Collections.Generic;
using Xamarin.Essentials.Stub;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The phone's network state and its changes.
    /// </summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => DeviceState.NetworkAccess;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles => DeviceState.ConnectionProfiles;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// The event is raised only when this is called, not by real network changes as in
        /// Xamarin.Essentials.
        /// </summary>
        internal static void OnChanged(ConnectivityChangedEventArgs e) => ConnectivityChanged?.Invoke(null, e);
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public enum ConnectionProfile
    {
        Unknown,
        Bluetooth,
        Cellular,
        Ethernet,
        WiFi
    }
}
