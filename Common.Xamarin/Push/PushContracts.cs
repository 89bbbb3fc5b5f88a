using System.Collections.Generic;

namespace Common.Contracts.PushNotifications
{
    /// <summary>
    /// A notification the user opened, with its data, the action chosen and its channel.
    /// </summary>
    public class PushNotificationOpenedEvent
    {
        public IDictionary<string, object> Data { get; set; }

        public string Identifier { get; set; }

        public string Type { get; set; }
    }

    public class PushNotificationRecievedEvent
    {
        public IDictionary<string, object> Data { get; set; }
    }

    public class PushNotificationDismissedEvent
    {
        public IDictionary<string, object> Data { get; set; }
    }

    /// <summary>
    /// The device got a new push token.
    /// </summary>
    public class PushNotificationTokenRefreshedEvent
    {
        public string Token { get; set; }
    }
}

namespace Common.Push.Contracts.Subscribing
{
    /// <summary>
    /// Registers the device's push handle with the hub under the given tags; the hub's
    /// RegistrationId comes back into the command.
    /// </summary>
    public class SubscribeCommand
    {
        public string ClientId { get; set; }

        public string Handle { get; set; }

        public string Platform { get; set; }

        public string RegistrationId { get; set; }

        public List<string> Tags { get; set; }
    }

    public class UnSubscribeCommand
    {
        public string ClientId { get; set; }

        public string RegistrationId { get; set; }
    }
}
