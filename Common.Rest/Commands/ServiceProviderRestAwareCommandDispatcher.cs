using Common.Contracts.Commands;
using Common.Events;
using Common.Services;
using System;
using System.Net.Http;
using IRestApi = Common.Contracts.Connectivity.IRestApi;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Common.Contracts.Connectivity;
using System.Linq;

namespace Common.Commands
{
    /// <summary>
    /// Runs the local handler first, then, when it succeeds, also sends the command to a web service
    /// when any API can handle it.
    /// </summary>
    public class ServiceProviderRestAwareCommandDispatcher : ICommandDispatcher
    {
        private readonly IEnumerable<IRestApi> _restApis;
        private readonly IRestService _restService;
        private readonly ICommandDispatcher _commandDispatcher;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly IRepository<RestCommandModel> _repository;
        private IServiceProvider _serviceProvider;

        /// <summary>
        /// True when any API maps the command's type, whether or not it is online.
        /// </summary>
        private Func<IEnumerable<IRestApi>, object, bool> hasApi = (apis, o) => apis.Any(x => x.CanHandle(o));

        /// <summary>
        /// Static and shared across instances and threads; once a type is listed its local handler
        /// is never tried again in this process.
        /// </summary>
        private static ConcurrentDictionary<string, bool> _unresolveableHandlerCommandTypes = new ConcurrentDictionary<string, bool>();

        public ServiceProviderRestAwareCommandDispatcher(IEnumerable<IRestApi> restApis, IRestService restService, ICommandDispatcher commandDispatcher, IEventDispatcher eventDispatcher, IRepository<RestCommandModel> repository, IServiceProvider serviceProvider = null)
        {
            _restApis = restApis;
            _restService = restService;
            _commandDispatcher = commandDispatcher;
            _eventDispatcher = eventDispatcher;
            _repository = repository;
            _serviceProvider = serviceProvider;
        }

        public ICommandResponse Dispatch<T>(T command)
        {
            ICommandResponse response = null;
            // Decided before local dispatch so it also controls which missing-handler errors are
            // tolerated.
            bool restFull = hasApi(_restApis, command);

            var typeName = typeof(T).FullName;
            try
            {
                if (!_unresolveableHandlerCommandTypes.ContainsKey(typeName))
                {
                    response = _commandDispatcher.Dispatch(command);
                    // A failed local response is returned and skips the REST call.
                    if (!response.Success)
                    {
                        return response;
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                // if there are no command handler found for this type, and we have already resolved the api,
                // assume that this is because the execution is happening on a server, and that no
                // dependency between rest api & handler is needed (but still needs to be registered).
                if (!ex.Message.Contains("No ICommandHandlerAsync") || !restFull)
                {
                    // Other invalid-operation errors, or a missing handler with no API to use, are
                    // thrown without listing the type.
                    throw new InvalidOperationException("", ex);
                }

                // only consider a single type once, as we cannot (afaik) see the difference in ioc registrations between 
                // a handler that is deliberately not resolvable and an actual mistake.
                _unresolveableHandlerCommandTypes.TryAdd(typeName, true);
            }

            if (restFull)
            {
                // Runs after a successful local dispatch or a tolerated missing handler; its
                // response replaces the local one.
                response = DispatchRestfully(command);
            }

            // The local response, or the REST response when an API can handle the command.
            return response;
        }

        public ICommandResponse<TResponse> Dispatch<T, TResponse>(T command)
        {
            // Commands with responses never go to a web service from here.
            return _commandDispatcher.Dispatch<T, TResponse>(command);
        }

        public async Task<ICommandResponse> DispatchAsync<T>(T command)
        {
            ICommandResponse response = null;
            bool restFull = hasApi(_restApis, command);

            var typeName = typeof(T).FullName;
            try
            {
                if (!_unresolveableHandlerCommandTypes.ContainsKey(typeName))
                {
                    // Same flow as the synchronous Dispatch.
                    response = await _commandDispatcher.DispatchAsync(command);
                    if (!response.Success)
                    {
                        return response;
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                // if there are no command handler found for this type, and we have already resolved the api,
                // assume that this is because the execution is happening on a server, and that no
                // dependency between rest api & handler is needed (but still needs to be registered).
                if (!ex.Message.Contains("No ICommandHandlerAsync") || !restFull)
                {
                    throw new InvalidOperationException("", ex);
                }

                // only consider a single type once, as we cannot (afaik) see the difference in ioc registrations between 
                // a handler that is deliberately not resolvable and an actual mistake.
                _unresolveableHandlerCommandTypes.TryAdd(typeName, true);
            }

            if (restFull)
            {
                response = await DispatchRestfullyAsync(command);
            }

            return response;
        }

        public Task<ICommandResponse<TResponse>> DispatchAsync<T, TResponse>(T command)
        {
            return _commandDispatcher.DispatchAsync<T, TResponse>(command);
        }

        private ICommandResponse DispatchRestfully<T>(T command)
        {
            if (_serviceProvider == null)
            {
                _serviceProvider = Common.DependencyResolver.Current;
            }

            // A new resolver per call steers the lookup to the REST command handler.
            return new DependencyResolverCommandDispatcher(new Common.Contracts.Commands.RestCommandHandlerResolver(_serviceProvider)).Dispatch(command);
        }

        private Task<ICommandResponse> DispatchRestfullyAsync<T>(T command)
        {
            if (_serviceProvider == null)
            {
                _serviceProvider = Common.DependencyResolver.Current;
            }

            return new DependencyResolverCommandDispatcher(new Common.Contracts.Commands.RestCommandHandlerResolver(_serviceProvider)).DispatchAsync(command);
        }
    }
}
