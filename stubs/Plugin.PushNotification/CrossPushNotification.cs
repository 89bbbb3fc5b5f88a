// Stand-in for Plugin.PushNotification: the device's push registration and shown push notifications, driven by the host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.PushNotification
{
    public interface IPushNotification
    {
        /// <summary>
        /// The device's push token, or null when not registered.
        /// </summary>
        string Token { get; }

        event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;
        event EventHandler<PushNotificationDataEventArgs> OnNotificationDeleted;
        event EventHandler<PushNotificationErrorEventArgs> OnNotificationError;

        void UnregisterForPushNotifications();

        /// <summary>
        /// Removes the shown push notification with this id.
        /// </summary>
        void RemoveNotification(int id);
    }

    /// <summary>
    /// Current is the device's push service. The host plays the push service and the user with
    /// SetToken, Receive, Open, Delete and Fail, which raise the matching events.
    /// </summary>
    public static class CrossPushNotification
    {
        private static readonly PushNotificationDevice _device = new PushNotificationDevice();

        public static IPushNotification Current => _device;

        /// <summary>
        /// The push notifications shown now, by id.
        /// </summary>
        public static IReadOnlyDictionary<int, IDictionary<string, object>> Shown => _device.Snapshot();

        /// <summary>
        /// The push service issues a new token.
        /// </summary>
        public static void SetToken(string token)
        {
            _device.SetToken(token);
        }

        /// <summary>
        /// A push notification arrives and is shown under the given id.
        /// </summary>
        public static void Receive(int id, IDictionary<string, object> data)
        {
            _device.Receive(id, data);
        }

        /// <summary>
        /// The user taps the shown notification, or one of its actions when identifier is given;
        /// it is no longer shown.
        /// </summary>
        public static void Open(int id, string identifier = null)
        {
            _device.Open(id, identifier);
        }

        /// <summary>
        /// The user dismisses the shown notification.
        /// </summary>
        public static void Delete(int id)
        {
            _device.Delete(id);
        }

        /// <summary>
        /// The push service reports an error.
        /// </summary>
        public static void Fail(string message)
        {
            _device.Fail(message);
        }

        private class PushNotificationDevice : IPushNotification
        {
            private readonly Dictionary<int, IDictionary<string, object>> _shown = new Dictionary<int, IDictionary<string, object>>();

            public string Token { get; private set; }

            public event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;
            public event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;
            public event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;
            public event EventHandler<PushNotificationDataEventArgs> OnNotificationDeleted;
            public event EventHandler<PushNotificationErrorEventArgs> OnNotificationError;

            public void UnregisterForPushNotifications()
            {
                Token = null;
            }

            public void RemoveNotification(int id)
            {
                lock (_shown)
                {
                    _shown.Remove(id);
                }
            }

            public IReadOnlyDictionary<int, IDictionary<string, object>> Snapshot()
            {
                lock (_shown)
                {
                    return _shown.ToDictionary(x => x.Key, x => x.Value);
                }
            }

            public void SetToken(string token)
            {
                Token = token;
                OnTokenRefresh?.Invoke(this, new PushNotificationTokenEventArgs(token));
            }

            public void Receive(int id, IDictionary<string, object> data)
            {
                lock (_shown)
                {
                    _shown[id] = data;
                }
                OnNotificationReceived?.Invoke(this, new PushNotificationDataEventArgs(data));
            }

            public void Open(int id, string identifier)
            {
                OnNotificationOpened?.Invoke(this, new PushNotificationResponseEventArgs(Take(id), identifier));
            }

            public void Delete(int id)
            {
                OnNotificationDeleted?.Invoke(this, new PushNotificationDataEventArgs(Take(id)));
            }

            public void Fail(string message)
            {
                OnNotificationError?.Invoke(this, new PushNotificationErrorEventArgs(message));
            }

            /// <summary>
            /// Removes a shown notification and gives its data.
            /// </summary>
            private IDictionary<string, object> Take(int id)
            {
                lock (_shown)
                {
                    if (!_shown.TryGetValue(id, out var data))
                    {
                        throw new ArgumentException($"No push notification {id} is shown.", nameof(id));
                    }
                    _shown.Remove(id);
                    return data;
                }
            }
        }
    }
}
