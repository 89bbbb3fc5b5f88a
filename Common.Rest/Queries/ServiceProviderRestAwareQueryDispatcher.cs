/*
 * A query dispatcher that routes a query to a REST API whenever any registered API must handle it,
 * and otherwise passes it to the wrapped dispatcher. Dispatch and DispatchAsync first normalize
 * the query with PrepareQuery and then decide with MustExecuteRestfully. On the REST path, the
 * first API that can handle the query is chosen and its operation resolved. The service's generic
 * RequestAsync is then called by reflection for the result type, and on failure an exception event
 * is raised and the error rethrown.
 */
namespace Common.Queries
{
    using Contracts.Connectivity;
    using Events;
    using Services;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class ServiceProviderRestAwareQueryDispatcher : IQueryDispatcher
    {
        readonly IEnumerable<IRestApi> _restApis;
        readonly IQueryDispatcher _queryDispatcher;
        readonly IRestService _restService;
        readonly IEventDispatcher _eventDispatcher;

        /// <summary>
        /// The REST route is taken when at least one API reports that it must handle the query
        /// object.
        /// </summary>
        readonly Func<IEnumerable<IRestApi>, object, Type, bool> MustExecuteRestfully =
            (apis, o, type) => apis.Any(x => x.MustHandle(o));

        public ServiceProviderRestAwareQueryDispatcher(
            IEnumerable<IRestApi> restApis,
            IRestService restService,
            IQueryDispatcher queryDispatcher,
            IEventDispatcher eventDispatcher)
        {
            _restApis = restApis;
            _queryDispatcher = queryDispatcher;
            _restService = restService;
            _eventDispatcher = eventDispatcher;
        }

        public TResult Dispatch<TQuery, TResult>(TQuery query = null) where TQuery : class, new()
        {
            query = PrepareQuery<TQuery, TResult>(query);

            // The synchronous path blocks on the REST task with GetAwaiter().GetResult(), which
            // rethrows the original exception rather than an AggregateException.
            if (MustExecuteRestfully(_restApis, query, typeof(TResult)))
                return DispatchRestfullyAsync<TQuery, TResult>(query).GetAwaiter().GetResult();

            return _queryDispatcher.Dispatch<TQuery, TResult>(query);
        }

        public async Task<TResult> DispatchAsync<TQuery, TResult>(TQuery query = null) where TQuery : class, new()
        {
            query = PrepareQuery<TQuery, TResult>(query);

            if (MustExecuteRestfully(_restApis, query, typeof(TResult)))
                return await DispatchRestfullyAsync<TQuery, TResult>(query);

            return await _queryDispatcher.DispatchAsync<TQuery, TResult>(query);
        }

        async Task<TResult> DispatchRestfullyAsync<TQuery, TResult>(TQuery query = null) where TQuery : class, new()
        {
            // A value-type result type throws ArgumentException before any API lookup or request.
            if (!typeof(TResult).IsClass)
                throw new ArgumentException("Result type: " + typeof(TResult).Name + " has to be a reference type");

            var api = _restApis.FirstOrDefault(x => x.CanHandle(query));
            var operation = await api.ResolveOperationAsync(query);
            var attempts = 0;

            while(true)
            {
                try
                {
                    attempts++;
                    // RequestAsync is looked up by name on the service's runtime type, closed over
                    // TResult, and its return is cast to Task<TResult> and awaited. A lookup by
                    // name alone needs exactly one RequestAsync overload, and an exception thrown
                    // synchronously inside the method arrives wrapped in
                    // TargetInvocationException.
                    return await(Task<TResult>)_restService.GetType()
                        .GetMethod("RequestAsync")
                        .MakeGenericMethod(typeof(TResult))
                        .Invoke(_restService, new object[] { operation.Method, operation.Path, query });
                }
                catch (Exception ex)
                {
                    // attempts is already 1, so the first failure raises the exception event and
                    // rethrows; unlike RestQueryHandlerAsync, there is no offline fallback here.
                    if (attempts >= 1)
                    {
                        await _eventDispatcher.RaiseEventAsync(new Contracts.Commands.RestQueryHandlerExceptionEvent
                        {
                            RestApi = api,
                            Exception = ex
                        });

                        throw;
                    }
                }
            }
        }

        internal static TQuery PrepareQuery<TQuery, TResult>(TQuery query) where TQuery : class, new()
        {
            // A null query is replaced with a new TQuery, so callers may omit it; a FetchByIdQuery
            // is then replaced by the result of For<TResult>(), cast back to TQuery.
            if (Equals(null, query))
                query = new TQuery();

            // hack to support typed FetchByIdQuery queries
            if (typeof(TQuery) == typeof(FetchByIdQuery))
                query = (query as FetchByIdQuery).For<TResult>() as TQuery;

            return query;
        }
    }
}
