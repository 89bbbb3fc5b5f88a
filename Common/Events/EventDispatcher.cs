/*
 * Delivers a domain event to handlers resolved from a service provider by the closed generic
 * handler interface for the event's runtime type, calling each handler's Handle or HandleAsync
 * through reflection. Each raise runs, in turn, optional unit-of-work saving, the event factory,
 * synchronous and asynchronous handlers, handlers for an EventDispatched wrapper, and publication
 * of both objects to an event aggregator. Handler failures are either collected and thrown after
 * the whole pass or thrown at the first failure, depending on static configuration.
 */
namespace Common.Events
{
    using Microsoft.Extensions.DependencyInjection;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Common.Collections;
    using Common.Threading.Tasks;

    /// <summary>
    /// Dispatches events to the registered synchronous and asynchronous handlers.
    /// </summary>
    public sealed class EventDispatcher : IEventDispatcher
    {
        /// <summary>
        /// Process-wide static defaults shared by every dispatcher; WrapExceptions is copied into
        /// each instance when it is constructed, so later changes reach only new instances.
        /// </summary>
        public class Configuration
        {
            public static bool WrapExceptions { get; set; } = true;
            public static bool SaveUnitOfWorks { get; set; } = false;
            public static bool HandlersYieldExceptions { get; set; } = true;
        }

        /// <summary>
        /// Invoked afresh for every handler lookup and unit-of-work save, so a factory may return a
        /// different provider each time.
        /// </summary>
        private readonly Func<IServiceProvider> _serviceProviderFactory;

        public EventDispatcher() : this(DependencyResolver.Current)
        {
        }

        public bool WrapExceptions { get; set; } = Configuration.WrapExceptions;

        public EventDispatcher(IServiceProvider serviceProvider)
        {
            this._serviceProviderFactory = () => serviceProvider;
        }

        public EventDispatcher(Func<IServiceProvider> serviceProviderFactory)
        {
            this._serviceProviderFactory = serviceProviderFactory;
        }

        private void _RaiseEvent(object domainEvent)
        {
            // Example: an Updated<string> event resolves IEventHandler<Updated<string>> from the
            // provider.
            var typeOfHandler = typeof(IEventHandler<>).MakeGenericType(domainEvent.GetType());

            var handlers = this._serviceProviderFactory().GetServices(typeOfHandler);

            var exceptions = new List<Exception>();

            foreach (var handler in handlers)
            {
                try
                {
                    // Looks up Handle on the handler's concrete type with the event's runtime type
                    // as parameter; reflection wraps anything the handler throws in
                    // TargetInvocationException.
                    handler.GetType().GetRuntimeMethod("Handle", new[] { domainEvent.GetType() })
                        .Invoke(handler, new[] { domainEvent });
                }
                catch (Exception ex)
                {
                    var exceptionToHandle = ex;
                    // Unwraps that reflection layer so the handler's own exception is the one
                    // reported or wrapped.
                    if (exceptionToHandle is TargetInvocationException && exceptionToHandle.InnerException != null)
                    {
                        exceptionToHandle = ex.InnerException;
                    }

                    if (this.WrapExceptions)
                    {
                        exceptionToHandle = new Commands.DispatchException(
                            $"Failed to dispatch {domainEvent.GetType()} with {handler.GetType()}",
                            domainEvent, exceptionToHandle);
                    }

                    // When yielding, the remaining handlers still run; otherwise the originally
                    // caught exception is rethrown as is and later handlers are skipped.
                    if (Configuration.HandlersYieldExceptions)
                    {
                        exceptions.Add(exceptionToHandle);
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // A single collected failure is thrown directly; two or more are thrown together as an
            // AggregateException.
            if (exceptions.Any())
            {
                if (exceptions.Count() == 1)
                {
                    throw exceptions.FirstOrDefault();
                }

                throw new AggregateException(exceptions);
            }
        }

        private async Task _RaiseEventAsync(object domainEvent)
        {
            var typeOfHandler = typeof(IEventHandlerAsync<>).MakeGenericType(domainEvent.GetType());

            var handlers = this._serviceProviderFactory().GetServices(typeOfHandler);

            var exceptions = new List<Exception>();

            foreach (var handler in handlers)
            {
                try
                {
                    // Each returned Task is awaited before the next handler starts, so
                    // asynchronous handlers run one after another, not concurrently.
                    await (Task)handler.GetType().GetRuntimeMethod("HandleAsync", new[] { domainEvent.GetType() })
                        .Invoke(handler, new[] { domainEvent });
                }
                catch (Exception ex)
                {
                    var exceptionToHandle = ex;
                    if (exceptionToHandle is TargetInvocationException && exceptionToHandle.InnerException != null)
                    {
                        exceptionToHandle = ex.InnerException;
                    }

                    if (this.WrapExceptions)
                    {
                        exceptionToHandle = new Commands.DispatchException(
                            $"Failed to dispatch {domainEvent.GetType()} with {handler.GetType()}",
                            domainEvent, exceptionToHandle);
                    }

                    if (Configuration.HandlersYieldExceptions)
                    {
                        exceptions.Add(exceptionToHandle);
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            if (exceptions.Any())
            {
                if (exceptions.Count() == 1)
                {
                    throw exceptions.FirstOrDefault();
                }

                throw new AggregateException(exceptions);
            }
        }

        private async Task SaveUnitOfWorkAsync()
        {
            // Skipped entirely when DependencyResolver.Current is null.
            if (DependencyResolver.Current != null)
            {
                var unitsToSave = _serviceProviderFactory.Invoke()
                    .GetServices(typeof(IUnitOfWork))
                    .Cast<IUnitOfWork>()
                    .ToList();

                var unit = _serviceProviderFactory.Invoke()
                    .GetService<IUnitOfWork>();

                // Adds the singly resolved unit only when the list does not already contain it;
                // example: if GetServices yields A and B and GetService yields B, only A and B are
                // saved.
                if(unit != null && !unitsToSave.Contains(unit))
                {
                    unitsToSave.Add(unit);
                }
                
                await unitsToSave.ForEachAsync(async o => await o.SaveAsync());
            }
        }

        private IEventAggregator Aggregator
        {
            get
            {
                // Prefers an aggregator from the global resolver and falls back to
                // EventAggregator.Default when none is registered or no resolver is set.
                var aggregator = DependencyResolver.Current != null ? DependencyResolver.GetService<IEventAggregator>() : null;

                if (aggregator == null)
                {
                    aggregator = EventAggregator.Default;
                }

                return aggregator;
            }
        }

        public void RaiseEvent(Func<object> eventFactory)
        {
            // Saving happens before the factory is called, so the event is created after the units
            // are saved.
            if (Configuration.SaveUnitOfWorks)
            {
                AsyncHelper.RunSynchronously(SaveUnitOfWorkAsync);
            }

            var domainEvent = eventFactory();

            // Synchronous handlers run first; if they throw, the asynchronous handlers, the
            // EventDispatched handlers and aggregator publication are all skipped.
            this._RaiseEvent(domainEvent);

            AsyncHelper.RunSynchronously(() => this._RaiseEventAsync(domainEvent));

            // On this path only asynchronous handlers receive the EventDispatched wrapper; the
            // aggregator then gets both the event and the wrapper.
            AsyncHelper.RunSynchronously(() =>
                this._RaiseEventAsync(new EventDispatched(domainEvent)));

            Aggregator.Publish(domainEvent);
            Aggregator.Publish(new EventDispatched(domainEvent));
        }

        public async Task RaiseEventAsync(Func<object> eventFactory)
        {
            if(Configuration.SaveUnitOfWorks)
            {
                await SaveUnitOfWorkAsync();
            }

            var domainEvent = eventFactory();

            // The asynchronous path runs asynchronous handlers before synchronous ones and
            // delivers EventDispatched to both kinds.
            await this._RaiseEventAsync(domainEvent);

            this._RaiseEvent(domainEvent);

            await this._RaiseEventAsync(new EventDispatched(domainEvent));

            this._RaiseEvent(new EventDispatched(domainEvent));

            Aggregator.Publish(domainEvent);
            Aggregator.Publish(new EventDispatched(domainEvent));
        }
    }
}
