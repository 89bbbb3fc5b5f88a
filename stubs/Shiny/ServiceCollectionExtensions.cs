// Stand-in for Shiny 2.x (Shiny.Notifications): registering notifications with the app's services.
using Microsoft.Extensions.DependencyInjection;
using Shiny.Notifications;

namespace Shiny
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers TDelegate as the INotificationDelegate and one INotificationManager that
        /// knows the given channels.
        /// </summary>
        public static void UseNotifications<TDelegate>(this IServiceCollection services, params Channel[] channels)
            where TDelegate : class, INotificationDelegate
        {
            services.AddSingleton<INotificationDelegate, TDelegate>();
            services.AddSingleton<INotificationManager>(sp => new NotificationManager(sp, channels));
        }
    }
}
