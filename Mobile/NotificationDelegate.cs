/*
 * Turns Shiny notification callbacks into application events. When a notification is opened or
 * received, it copies the payload into a dictionary and raises an opened or received event through
 * an IEventDispatcher that is resolved at call time.
 */
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Contracts.PushNotifications;
using Common.Events;
using Shiny.Notifications;

namespace Mobile
{
    public class NotificationDelegate : INotificationDelegate
    {
        private readonly INotificationManager notifications;

        public NotificationDelegate(INotificationManager notifications)
        {
            this.notifications = notifications;
        }

        public Task OnEntry(NotificationResponse response)
        {
            var raiser = DependencyResolver.GetService<IEventDispatcher>();
            // The channel identifier becomes Type and the chosen action's identifier becomes
            // Identifier. For example, tapping Arrived on the Arrive channel gives Type "Arrive"
            // and Identifier "arrived". A null payload leaves Data null.
            var evt = new PushNotificationOpenedEvent
            {
                Data = response.Notification.Payload?.ToDictionary(x => x.Key, y => (object)y.Value),
                Identifier = response.ActionIdentifier,                
                Type = response.Notification.Channel
            };
            return raiser.RaiseEventAsync(evt);
        }

        public Task OnReceived(Shiny.Notifications.Notification notification)
        {
            var raiser = DependencyResolver.GetService<IEventDispatcher>();
            var evt = new PushNotificationRecievedEvent
            {
                Data = notification.Payload?.ToDictionary(x => x.Key, y => (object)y.Value)
            };
            return raiser.RaiseEventAsync(evt);
        }
    }
}
