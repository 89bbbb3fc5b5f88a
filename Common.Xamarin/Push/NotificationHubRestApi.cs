using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Contracts.Connectivity;
using Common.Events;
using Common.Push.Contracts.Subscribing;
using Common.Services;

namespace Common.Push.RestServices
{
    /// <summary>
    /// The push notification hub: its base address, and its status probed like the app's API.
    /// Nothing is queued: a subscription goes out at once, so its RegistrationId comes back into
    /// the command.
    /// </summary>
    public class NotificationHubRestApiConfiguration : RestApiConfiguration, IIsOnlinePollingRestApiConfiguration
    {
        public NotificationHubRestApiConfiguration()
        {
            Name = "Push";
        }

        public RestApiIsOnlineConfiguration IsOnline { get; } = new RestApiIsOnlineConfiguration();
    }

    /// <summary>
    /// Subscribes the device's push handle to the hub and unsubscribes it.
    /// </summary>
    public class NotificationHubRestApi : ConfigurableRestApi
    {
        public NotificationHubRestApi(NotificationHubRestApiConfiguration configuration, IEventDispatcher eventDispatcher, IRestService restService)
            : base(configuration, eventDispatcher, restService)
        {
        }

        protected override Task CreateResourceMapAsync(IDictionary<Type, IRestOperationPartMapper> map)
        {
            map.MapPost<SubscribeCommand>("subscriptions")
               .MapPost<UnSubscribeCommand>("subscriptions/unsubscribe");

            return Task.CompletedTask;
        }
    }
}
