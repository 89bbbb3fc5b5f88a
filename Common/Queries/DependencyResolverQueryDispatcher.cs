/*
 * Dispatches queries to handlers resolved from a service provider, announcing each dispatch
 * through events. Dispatch and DispatchAsync each resolve a handler of their preferred kind,
 * falling back to the other kind, then prepare the query with PrepareQuery. They raise a typed and
 * an untyped dispatching event, run the handler, and raise a typed and an untyped dispatched
 * event. Failures inside that sequence are wrapped in DispatchException when WrapExceptions is
 * set, and finding no handler throws NotSupportedException. PrepareQuery is also used by
 * ConditionalQueryDispatcher.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Common.Commands;
using Common.Events;
using Common.Runtime;
using Common.Threading.Tasks;

namespace Common.Queries
{
    /// <summary>
    /// Kept as an alias that inherits everything; the false flag makes its use a compiler warning,
    /// not an error.
    /// </summary>
    [Obsolete("please use DependencyResolverQueryDispatcher instead", false)]
    public sealed class QueryDispatcher : DependencyResolverQueryDispatcher {}

    public class DependencyResolverQueryDispatcher : IQueryDispatcher
    {
        /// <summary>
        /// Invoked on every ServiceProvider access, so each handler and event-dispatcher lookup
        /// uses whatever provider the factory returns at that moment.
        /// </summary>
        private readonly Func<IServiceProvider> _serviceProviderFactory;

        /// <summary>
        /// Sets WrapExceptions explicitly, overriding the Configuration default the instance would
        /// otherwise take.
        /// </summary>
        public static DependencyResolverQueryDispatcher UsingResolver(Func<IServiceProvider> dependencyResolverFactory,
            bool wrapExceptions = true)
        {
            return new DependencyResolverQueryDispatcher(dependencyResolverFactory) { WrapExceptions = wrapExceptions };
        }

        /// <summary>
        /// the default behaviour is to wrap exceptions for queries. 
        /// for queries, this is nificed because errors are kind of expected from a query
        /// </summary>
        public bool WrapExceptions { get; set; } = Configuration.WrapExceptions;

        /// <summary>
        /// Holds the process-wide default copied into WrapExceptions when each dispatcher is
        /// constructed; changing it later leaves existing dispatchers as they were.
        /// </summary>
        public class Configuration
        {
            public static bool WrapExceptions { get; set; } = true;
        }

        protected DependencyResolverQueryDispatcher(Func<IServiceProvider> serviceProviderFactory)
        {
            _serviceProviderFactory = serviceProviderFactory;
        }

        public DependencyResolverQueryDispatcher(IServiceProvider serviceProvider) :
            this(() => serviceProvider)
        {
        }

        /// <summary>
        /// Resolves through DependencyResolver.Current afresh on each lookup rather than capturing
        /// it once.
        /// </summary>
        public DependencyResolverQueryDispatcher() : this(() => DependencyResolver.Current)
        {
        }

        private IServiceProvider ServiceProvider
        {
            get { return _serviceProviderFactory(); }
        }

        /// <summary>
        /// Looked up again for each event raised; with no IEventDispatcher registered, events go to
        /// a NoOpEventDispatcher.
        /// </summary>
        private IEventDispatcher EventDispatcher =>
            this.ServiceProvider.GetService<IEventDispatcher>() ?? new NoOpEventDispatcher();

        /// <summary>
        /// A registered sync handler wins; the async handler is only looked up when no sync one
        /// exists. Resolution runs before PrepareQuery, so it depends only on the static TQuery and
        /// TResult.
        /// </summary>
        public TResult Dispatch<TQuery, TResult>(TQuery query) where TQuery : class, new()
        {
            IQueryHandler<TQuery, TResult> syncHandler = this.ServiceProvider.GetService<IQueryHandler<TQuery, TResult>>();
            IQueryHandlerAsync<TQuery, TResult> asyncHandler = null;

            if (syncHandler == null)
            {
                asyncHandler = this.ServiceProvider.GetService<IQueryHandlerAsync<TQuery, TResult>>();
            }
           
            query = PrepareQuery<TQuery, TResult>(query);

            try
            {
                if (asyncHandler != null)
                {
                    EventDispatcher.RaiseEvent(new QueryDispatching<TQuery>
                    {
                        Query = query
                    });

                    EventDispatcher.RaiseEvent(new QueryDispatching
                    {
                        Query = query
                    });
                    
                    // The async handler is run to completion synchronously through AsyncHelper.
                    var asyncResult = AsyncHelper.RunSynchronously(() =>  asyncHandler.HandleAsync(query) );

                    // The typed dispatched event is built by reflection, so
                    // QueryDispatched<TQuery, TResult> needs a public constructor taking the query
                    // and the result in that order.
                    EventDispatcher.RaiseEvent(GenericObjectFactory.Create(typeof(QueryDispatched<,>),
                        new[] {typeof(TQuery), typeof(TResult)},
                        query, asyncResult)
                    );

                    EventDispatcher.RaiseEvent(new QueryDispatched
                    {
                        Query = query,
                        Result = asyncResult
                    });

                    return asyncResult;
                }
                if (syncHandler != null)
                {
                    EventDispatcher.RaiseEvent(new QueryDispatching<TQuery>
                    {
                        Query = query
                    });

                    EventDispatcher.RaiseEvent(new QueryDispatching()
                    {
                        Query = query
                    });
                    
                    var result = syncHandler.Handle(query);

                    EventDispatcher.RaiseEvent(GenericObjectFactory.Create(typeof(QueryDispatched<,>),
                        new[] {typeof(TQuery), typeof(TResult)},
                        query, result)
                    );

                    EventDispatcher.RaiseEvent(new QueryDispatched
                    {
                        Query = query,
                        Result = result
                    });

                    return result;
                }
            }

            catch (Exception exception)
            {
                // Anything thrown by event handlers or the query handler lands here. Inside the
                // try at least one handler is non-null, so the message names it, and the caught
                // exception becomes the inner one. Without wrapping, the bare throw keeps its
                // stack trace.
                if (WrapExceptions)
                {
                    throw new DispatchException(
                        string.Format("Failed to dispatch {0} with {1}",
                            query.GetType(),
                            ((object) syncHandler ?? asyncHandler)
                            .GetType()),
                        query, exception);
                }

                throw;
            }
            
            // Reached only when neither handler was found; thrown outside the try, so it is never
            // wrapped.
            throw new NotSupportedException(
                string.Format("No handler found that implements IQueryHandler<{0},{1}> or IQueryHandlerAsync<{2},{3}>",
                    typeof(TQuery),
                    typeof(TResult),
                    typeof(TQuery),
                    typeof(TResult)));
        }

        /// <summary>
        /// Mirrors Dispatch with the preference reversed: an async handler wins and the sync one is
        /// only looked up when no async one exists.
        /// </summary>
        public async Task<TResult> DispatchAsync<TQuery, TResult>(TQuery query) where TQuery : class, new()
        {
            IQueryHandlerAsync<TQuery, TResult> asyncHandler = this.ServiceProvider.GetService<IQueryHandlerAsync<TQuery, TResult>>();
            IQueryHandler<TQuery, TResult> syncHandler = null;

            if (asyncHandler == null)
            {
                syncHandler = this.ServiceProvider.GetService<IQueryHandler<TQuery, TResult>>();
            }

            query = PrepareQuery<TQuery, TResult>(query);

            try
            {
                if (asyncHandler != null)
                {
                    await EventDispatcher.RaiseEventAsync(new QueryDispatching<TQuery>
                    {
                        Query = query
                    });

                    await EventDispatcher.RaiseEventAsync(new QueryDispatching
                    {
                        Query = query
                    });

                    var asyncResult = await asyncHandler.HandleAsync(query);

                    await EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(QueryDispatched<,>),
                        new[] {typeof(TQuery), typeof(TResult)},
                        query, asyncResult)
                    );

                    await EventDispatcher.RaiseEventAsync(new QueryDispatched
                    {
                        Query = query,
                        Result = asyncResult
                    });

                    return asyncResult;
                }
                if (syncHandler != null)
                {
                    await EventDispatcher.RaiseEventAsync(new QueryDispatching<TQuery>
                    {
                        Query = query
                    });

                    await EventDispatcher.RaiseEventAsync(new QueryDispatching
                    {
                        Query = query
                    });

                    // The sync handler runs on the calling thread before any await;
                    // Task.FromResult only wraps its finished result.
                    var result = await Task.FromResult(syncHandler.Handle(query));

                    await EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(QueryDispatched<,>),
                        new[] {typeof(TQuery), typeof(TResult)},
                        query, result)
                    );

                    await EventDispatcher.RaiseEventAsync(new QueryDispatched
                    {
                        Query = query,
                        Result = result
                    });

                    return result;
                }
            }

            catch (Exception exception)
            {
                if (WrapExceptions)
                {
                    throw new DispatchException(
                        string.Format("Failed to dispatch {0} with {1}",
                            query.GetType(),
                            ((object)asyncHandler ?? syncHandler)
                                .GetType()),
                        query, exception);
                }

                throw;
            }
            
            
            throw new NotSupportedException(
                string.Format("No handler found that implements IQueryHandlerAsync<{0},{1}> or IQueryHandler<{2},{3}>",
                    typeof(TQuery),
                    typeof(TResult),
                    typeof(TQuery),
                    typeof(TResult)));
        }

        /// <summary>
        /// Shared by both dispatchers. A null query becomes new TQuery(), which is why the
        /// constraint demands a parameterless constructor. Only an exact FetchByIdQuery, not a
        /// subclass, is swapped for FetchByIdQueryFor&lt;TResult&gt;: dispatching FetchByIdQuery
        /// with Id 5 for Customer hands the handler a FetchByIdQueryFor&lt;Customer&gt; with Id 5,
        /// though the handler was resolved for FetchByIdQuery. The Id is copied through its getter,
        /// so a one-element array Id arrives unwrapped.
        /// </summary>
        internal static TQuery PrepareQuery<TQuery, TResult>(TQuery query)
        where TQuery : class, new()
        {
            // if query is null, try to create a default version.
            if (Equals(null, query))
            {
                query = new TQuery();
            }

            // if passed a FetchByIdQuery, this will set the type parameter.
            if (typeof(TQuery) == typeof(FetchByIdQuery))
            {
                query = ((FetchByIdQuery) (object) query).For<TResult>() as TQuery;
            }

            return query;
        }
    }
}
