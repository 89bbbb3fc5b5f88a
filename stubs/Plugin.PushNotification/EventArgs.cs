// Stand-in for Plugin.PushNotification: the arguments of the push events.
using System;
using System.Collections.Generic;

namespace Plugin.PushNotification
{
    /// <summary>
    /// How a push notification was opened: by tapping it, or by one of its action buttons.
    /// </summary>
    public enum NotificationOpenType
    {
        Default,
        Action
    }

    public class PushNotificationTokenEventArgs : EventArgs
    {
        public PushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class PushNotificationDataEventArgs : EventArgs
    {
        public PushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    /// <summary>
    /// An opened push notification; Identifier is the chosen action, or null when the
    /// notification itself was tapped.
    /// </summary>
    public class PushNotificationResponseEventArgs : EventArgs
    {
        public PushNotificationResponseEventArgs(IDictionary<string, object> data, string identifier)
        {
            Data = data;
            Identifier = identifier;
            Type = identifier == null ? NotificationOpenType.Default : NotificationOpenType.Action;
        }

        public IDictionary<string, object> Data { get; }
        public string Identifier { get; }
        public NotificationOpenType Type { get; }
    }

    public class PushNotificationErrorEventArgs : EventArgs
    {
        public PushNotificationErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
