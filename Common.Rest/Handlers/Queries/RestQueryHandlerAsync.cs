/*
 * Answers a query by sending it to the REST endpoint of the first API that accepts it, and falls
 * back to the local query dispatcher when that API reports itself offline. The operation (HTTP
 * method and path) is resolved once, before the request loop. When a request fails while the API
 * is online, an exception event carrying the API and the error is raised and the original
 * exception is rethrown. Handle is a blocking wrapper over HandleAsync.
 */
namespace Common.Handlers.Queries
{
    using Contracts.Commands;
    using Contracts.Connectivity;
    using Events;
    using Common.Queries;
    using Services;
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;

    public class RestQueryHandlerAsync<TQuery, TResult> : IQueryHandlerAsync<TQuery, TResult>
        where TQuery : class, new()
        where TResult : class, new()
    {
        private readonly IRestService _restService;
        private readonly IRestApi[] _restApis;
        private readonly IQueryDispatcher _queryDispatcher;
        private readonly IEventDispatcher _eventDispatcher;

        public RestQueryHandlerAsync(
            IRestService restService,
            IRestApi[] restApis,
            IQueryDispatcher queryDispatcher,
            IEventDispatcher eventDispatcher)
        {
            _restService = restService;
            _restApis = restApis;
            _queryDispatcher = queryDispatcher;
            _eventDispatcher = eventDispatcher;
        }

        public async Task<TResult> HandleAsync(TQuery query)
        {
            // Expects at least one API in _restApis to accept the query; the first match in array
            // order wins.
            var api = _restApis.FirstOrDefault(x => x.CanHandle(query));
            var operation = await api.ResolveOperationAsync(query);
            var attempts = 0;

            while(true)
            {
                try
                {
                    attempts++;
                    return await _restService.RequestAsync<TResult>(operation.Method, operation.Path, query);
                }
                catch (Exception ex)
                {
                    // IsOnline is read after the failure, so a request that failed while the API
                    // reports itself offline is answered by the local dispatcher instead of
                    // throwing.
                    if (!api.IsOnline)
                        return await _queryDispatcher.DispatchAsync<TQuery, TResult>(query);

                    // attempts is already 1 at this point, so the first failure while the API is
                    // online raises the event and rethrows; a bare throw keeps the original stack
                    // trace.
                    if (attempts >= 1)
                    {
                        await _eventDispatcher.RaiseEventAsync(new RestQueryHandlerExceptionEvent
                        {
                            RestApi = api,
                            Exception = ex
                        });

                        throw;
                    }
                }
            }
        }

        public TResult Handle(TQuery query)
        {
            // This blocks the calling thread until the task finishes; a failure reaches the caller
            // wrapped in an AggregateException from Result.
            return HandleAsync(query).Result;
        }
    }
}
