// Stand-in for Shiny 2.x (Shiny.Notifications): the notification, channel and response types and the delegate the app implements.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shiny.Notifications
{
    /// <summary>
    /// A local notification. An Id of 0 is replaced by a free id when it is sent.
    /// </summary>
    public class Notification
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Identifier of a channel registered with UseNotifications, or null for none.
        /// </summary>
        public string Channel { get; set; }
        public IDictionary<string, string> Payload { get; set; }
        public int? BadgeCount { get; set; }
        public AndroidOptions Android { get; set; }
    }

    /// <summary>
    /// Android display options. A tap removes the notification from the tray unless AutoCancel is
    /// false.
    /// </summary>
    public class AndroidOptions
    {
        public bool UseBigTextStyle { get; set; }
        public bool ShowWhen { get; set; } = true;
        public bool AutoCancel { get; set; } = true;
        public bool OnGoing { get; set; }
    }

    /// <summary>
    /// A notification channel and the actions its notifications offer.
    /// </summary>
    public class Channel
    {
        public string Identifier { get; set; }
        public List<ChannelAction> Actions { get; set; } = new List<ChannelAction>();
    }

    public class ChannelAction
    {
        public string Identifier { get; set; }
        public string Title { get; set; }
        public ChannelActionType ActionType { get; set; }
    }

    public enum ChannelActionType
    {
        None,
        Destructive
    }

    /// <summary>
    /// A tap on a notification: ActionIdentifier is the chosen action, or null for the
    /// notification itself.
    /// </summary>
    public class NotificationResponse
    {
        public NotificationResponse(Notification notification, string actionIdentifier)
        {
            Notification = notification;
            ActionIdentifier = actionIdentifier;
        }

        public Notification Notification { get; }
        public string ActionIdentifier { get; }
    }

    /// <summary>
    /// The app's handler for notification taps.
    /// </summary>
    public interface INotificationDelegate
    {
        Task OnEntry(NotificationResponse response);
        Task OnReceived(Notification notification);
    }
}
