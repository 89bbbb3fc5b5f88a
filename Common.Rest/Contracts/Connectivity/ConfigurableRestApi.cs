using Common.Contracts.Sync;
using Common.Events;
using Common.Services;
using Common.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Contracts.Connectivity
{
    public interface IIsOnlinePollingRestApiConfiguration
    {
        /// <summary>
        /// Options when an is onlinecheck is performed on the <see cref="Common.Contracts.Connectivity.RestApi"/>.
        /// </summary>
        RestApiIsOnlineConfiguration IsOnline { get; }
    }

    public interface IResourceMapRestApiConfiguration
    {
        /// <summary>
        /// Global resource mappings specified as part of the configuration of the <see cref="Common.Contracts.Connectivity.RestApi"/>.
        /// </summary>
        Dictionary<Type, IRestOperationPartMapper> ResourceMap { get; }
    }

    /// <summary>
    /// RestApi whose resource map and reachability polling come from its configuration object;
    /// dispose it to stop the poll timer.
    /// </summary>
    public class ConfigurableRestApi : RestApi, IDisposable
    {
        private RestApiConfiguration _configuration;

        private bool _online;

        private readonly Timer _pinger;
        private readonly IRestService _restService;
        private readonly IEventDispatcher _eventDispatcher;

        /// <summary>
        /// Volatile so the timer callback and awaiting continuations on other threads see the
        /// latest flags.
        /// </summary>
        private volatile bool _checkingStatus;
        private volatile bool _hasChecked;

        public ConfigurableRestApi(RestApiConfiguration configuration, IEventDispatcher eventDispatcher, IRestService restService)
        {
            _configuration = configuration;
            _eventDispatcher = eventDispatcher;
            _restService = restService;


            // Only OnlineFirst starts as online; OfflineFirst and configurations without offline
            // settings start offline until the first poll succeeds.
            if (configuration is IOfflineRestApiConfiguration c)
            {
                _online = c.Behaviour == OfflineRestApiBehaviour.OnlineFirst;
            }

            // Without polling configuration _pinger stays null and IsOnline never changes after
            // construction.
            if (configuration is IIsOnlinePollingRestApiConfiguration o)
            {
                // With the defaults the first check runs after 1 second and then every 5 seconds.
                _pinger = new Timer(StatusCheck_Tick, null, o.IsOnline.IsOnlinePollingStartIn, o.IsOnline.IsOnlinePollingInterval);
            }
        }

        /// <summary>
        /// Gets the name of the <see cref="Common.Contracts.Connectivity.RestApi"/> instance.
        /// </summary>
        public override string Name => Configuration.Name;

        /// <summary>
        /// Gets the URI of the web service bound to the <see cref="Common.Contracts.Connectivity.RestApi"/> instance.
        /// </summary>
        public override Uri BaseUri => Configuration.BaseUri;

        public override bool IsOnline => _online;

        /// <summary>
        /// Gets the instance of the <see cref="Common.Contracts.Connectivity.RestApiConfiguration"/>. Overrides the <see cref="Common.Contracts.Connectivity.RestApi.Configuration"/> property by returning the configuration associated to this type.
        /// </summary>
        public override RestApiConfiguration Configuration => _configuration;

        /// <summary>
        /// Timer callback: builds the status URI from BaseUri, optionally overriding scheme and
        /// port, then starts the check without awaiting it.
        /// </summary>
        private void StatusCheck_Tick(object state)
        {
            if (Configuration is IIsOnlinePollingRestApiConfiguration c)
            {
                var uri = Configuration.BaseUri;

                if (!string.IsNullOrWhiteSpace(c.IsOnline.IsOnlinePollingIntervalScheme))
                {
                    // A scheme override keeps host, path and port; a later port override is
                    // applied on top of this result.
                    uri = new UriBuilder(uri) { Scheme = c.IsOnline.IsOnlinePollingIntervalScheme }.Uri;
                }

                if (c.IsOnline.IsOnlinePollingIntervalPort.HasValue)
                {
                    uri = new UriBuilder(uri) { Port = c.IsOnline.IsOnlinePollingIntervalPort.Value }.Uri;
                }

                // Not awaited, so ticks keep firing on schedule; overlapping checks are dropped by
                // the _checkingStatus guard.
                CheckOnlineAsync(c.IsOnline.IsOnlinePollingIntervalOperationPart.AsOperation(uri));
            }
        }

        private async Task CheckOnlineAsync(RestOperation operation)
        {
            // Skips this tick while the previous check is still running so two requests never race
            // to set _online.
            if (_checkingStatus)
            {
                return;
            }

            _checkingStatus = true;
            // Captured before the request so a change of state can be detected afterwards.
            var currentStatus = this.IsOnline;

            try
            {
                // We use 'status' operation anyway and only make sure there isn't an error/exception
                await _restService.RequestAsync<object>(operation.Method, operation.Path).TimeoutAfter(TimeSpan.FromSeconds(5));
                // Any completed response within 5 seconds counts as online; the response body is
                // ignored.
                _online = true;
            }
            catch (Exception)
            {
                // Every exception, including the timeout, marks the API offline.
                _online = false;
            }
            finally
            {
                // Cleared before the event is raised so the next tick can start a new check.
                _checkingStatus = false;
            }

            // Only raise the event when the status changed or has never been checked before
            if (currentStatus != _online || !_hasChecked)
            {
                var @event = new ApiConnectivityChangedEvent
                {
                    RestApi = this
                };
                // Not awaited; handlers read the current state through RestApi.IsOnline.
                _eventDispatcher.RaiseEventAsync(@event);
            }

            _hasChecked = true;
        }

        /// <summary>
        /// Copies the configured ResourceMap only into an empty map, so entries added before this
        /// call are kept.
        /// </summary>
        protected override Task CreateResourceMapAsync(IDictionary<Type, IRestOperationPartMapper> map)
        {
            // If the resource map has at least one item...
            if (map.Any())
            {
                // ...exit as we don't want to overwrite what's been already mapped
                return Task.CompletedTask;
            }

            // ...otherwise, go ahead & create the resource map
            if (this.Configuration is IResourceMapRestApiConfiguration c)
            {
                foreach (var kvp in c.ResourceMap)
                {
                    // Dictionary.Add throws on a duplicate key, so the map must be empty when this
                    // runs.
                    map.Add(kvp.Key, kvp.Value);
                }
            }

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            // Stops further polling; a check already in flight still completes.
            _pinger?.Dispose();
        }
    }
}
