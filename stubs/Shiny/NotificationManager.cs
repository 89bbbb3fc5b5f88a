// Stand-in for Shiny 2.x (Shiny.Notifications): the notification manager, keeping sent notifications in a tray the host can list and tap.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace Shiny.Notifications
{
    public interface INotificationManager
    {
        /// <summary>
        /// Shows the notification, replacing any in the tray with the same id.
        /// </summary>
        Task Send(Notification notification);

        /// <summary>
        /// Removes the notification with this id from the tray, if shown.
        /// </summary>
        Task Cancel(int id);

        /// <summary>
        /// The notifications shown now, oldest first.
        /// </summary>
        IReadOnlyList<Notification> Tray { get; }

        /// <summary>
        /// The user taps a shown notification, or one of its channel's actions when
        /// actionIdentifier is given; the registered INotificationDelegate gets OnEntry.
        /// </summary>
        Task Tap(int id, string actionIdentifier = null);
    }

    public class NotificationManager : INotificationManager
    {
        private readonly IServiceProvider _services;
        private readonly IReadOnlyList<Channel> _channels;
        private readonly List<Notification> _tray = new List<Notification>();

        public NotificationManager(IServiceProvider services, IEnumerable<Channel> channels)
        {
            _services = services;
            _channels = channels?.ToList() ?? new List<Channel>();
        }

        public IReadOnlyList<Notification> Tray
        {
            get
            {
                lock (_tray)
                {
                    return _tray.ToList();
                }
            }
        }

        public Task Send(Notification notification)
        {
            if (notification.Channel != null && FindChannel(notification.Channel) == null)
            {
                throw new ArgumentException($"No channel '{notification.Channel}' is registered.", nameof(notification));
            }
            lock (_tray)
            {
                if (notification.Id == 0)
                {
                    notification.Id = _tray.Count == 0 ? 1 : _tray.Max(x => x.Id) + 1;
                }
                _tray.RemoveAll(x => x.Id == notification.Id);
                _tray.Add(notification);
            }
            return Task.CompletedTask;
        }

        public Task Cancel(int id)
        {
            lock (_tray)
            {
                _tray.RemoveAll(x => x.Id == id);
            }
            return Task.CompletedTask;
        }

        public Task Tap(int id, string actionIdentifier = null)
        {
            Notification notification;
            lock (_tray)
            {
                notification = _tray.FirstOrDefault(x => x.Id == id)
                    ?? throw new ArgumentException($"No notification {id} is in the tray.", nameof(id));
                if (actionIdentifier != null
                    && FindChannel(notification.Channel)?.Actions?.Any(x => x.Identifier == actionIdentifier) != true)
                {
                    throw new ArgumentException($"Channel '{notification.Channel}' has no action '{actionIdentifier}'.", nameof(actionIdentifier));
                }
                if (notification.Android?.AutoCancel ?? true)
                {
                    _tray.Remove(notification);
                }
            }
            var handler = _services.GetRequiredService<INotificationDelegate>();
            return handler.OnEntry(new NotificationResponse(notification, actionIdentifier));
        }

        private Channel FindChannel(string identifier)
        {
            return _channels.FirstOrDefault(x => x.Identifier == identifier);
        }
    }
}
