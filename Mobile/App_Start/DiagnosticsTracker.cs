/*
 * Times and counts dispatched commands, queries and events while a debugger is attached, and
 * summarizes them per type name. Each decorator wraps a real dispatcher. On each call it adds an
 * entry to the matching summary of the single shared DispatcherDiagnostics, calls through, and
 * ends the entry, passing the exception if one was thrown. KeySummaries then folds the entries
 * into per-key counts and durations. Without a debugger, each call passes straight through and
 * nothing is recorded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Common.Commands;
using Common.Events;
using Common.Queries;

namespace Mobile.App_Start
{
    public class DiagnosticSummary
    {
        /// <summary>
        /// Entries are only ever enqueued here, so every recorded dispatch stays for the life of
        /// the summary. The concurrent queue lets decorators on different threads add entries at
        /// the same time.
        /// </summary>
        private ConcurrentQueue<DispatchedEntry> Dispatched { get; set; } = new ConcurrentQueue<DispatchedEntry>();

        /// <summary>
        /// The entry's start time is taken when it is constructed, so the timed span begins at this
        /// call, just before the dispatch. The entry is returned so the caller can end it.
        /// </summary>
        public DispatchedEntry Add(string key)
        {
            var result = new DispatchedEntry
            {
                Key = key
            };

            Dispatched.Enqueue(result);

            return result;
        }

        /// <summary>
        /// Gives the distinct type names in order of first appearance. It is evaluated lazily, so
        /// each enumeration reads the queue as it stands at that moment.
        /// </summary>
        public IEnumerable<string> Keys =>
            this.Dispatched.Select(x => x.Key).Distinct();

        /// <summary>
        /// ToList takes a snapshot of the queue first, so the grouping works on a fixed copy; the
        /// queue takes entries added at the same time safely.
        /// </summary>
        public IEnumerable<KeySummary> KeySummaries => this.Dispatched
            .ToList()
            .GroupBy(x => x.Key)
            .Select(x => new KeySummary

            {
                Key = x.First().Key,
                Executions = x.Count(),
                Failures = x.Count(y => y.Exception != null),
                Success = x.Count(y => y.Exception == null),
                TotalDuration = TimeSpan.FromSeconds(x.Sum(y => y.Duration.TotalSeconds)),
            })
            .OrderByDescending(x => x.Executions);
    }

    /// <summary>
    /// Started and Ended both default to the creation time. An entry that has not been ended
    /// therefore has a duration near zero and no exception, so it counts as a success.
    /// </summary>
    public class DispatchedEntry
    {
        public Exception Exception { get; set; }
        public string Key { get; set; }
        public TimeSpan Duration => Ended.Subtract(Started);

        /// <summary>
        /// Resets the start time; the decorators never call this and rely on the time set at
        /// construction.
        /// </summary>
        public void Start() => this.Started = DateTimeOffset.Now;
        /// <summary>
        /// Passing the caught exception marks a failure, while calling with no argument marks
        /// success; calling again overwrites both values.
        /// </summary>
        public void End(Exception ex = null)
        {
            this.Exception = ex;
            this.Ended = DateTimeOffset.Now;
        }

        public DateTimeOffset Started { get; set; } = DateTimeOffset.Now;
        public DateTimeOffset Ended { get; set; } = DateTimeOffset.Now;
    }

    /// <summary>
    /// For summaries built by KeySummaries, Failures plus Success always equals Executions, because
    /// each entry either has an exception or does not.
    /// </summary>
    public class KeySummary
    {
        public string Key { get; set; }
        public long Executions { get; set; }
        public long Failures { get; set; }
        public long Success { get; set; }
        public TimeSpan TotalDuration { get; set; }
        /// <summary>
        /// Example: 3 executions totalling 1.5 s give 0.5 s. Summaries from KeySummaries have at
        /// least one execution, because every group holds an entry.
        /// </summary>
        public TimeSpan AverageDuration => TimeSpan.FromSeconds(this.TotalDuration.TotalSeconds / this.Executions);
    }

    public class DispatcherDiagnostics
    {
        /// <summary>
        /// The private constructor stops other instances from being created, so all decorators
        /// record into these same three summaries.
        /// </summary>
        private static readonly DispatcherDiagnostics _Instance = new DispatcherDiagnostics();
        
        public static DispatcherDiagnostics Instance => _Instance;

        private DispatcherDiagnostics() { }

        public DiagnosticSummary Commands { get; } = new DiagnosticSummary();
        public DiagnosticSummary Queries { get; } = new DiagnosticSummary();
        public DiagnosticSummary Events { get; } = new DiagnosticSummary();
    }

    /// <summary>
    /// Records each command under the full name of its runtime type, so a derived command is
    /// counted under its own type rather than under T.
    /// </summary>
    public class DiagnosticCommandDispatcherDecorator : ICommandDispatcher
    {
        private ICommandDispatcher _actualDispatcher;

        public DiagnosticCommandDispatcherDecorator(ICommandDispatcher actualDispatcher) => _actualDispatcher = actualDispatcher;

        public ICommandResponse Dispatch<T>(T command)
        {
            // Checked on every call, so attaching or detaching a debugger mid-run starts or stops
            // recording from the next dispatch.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                var summaryEntry = DispatcherDiagnostics.Instance.Commands.Add(command.GetType().FullName);

                try
                {
                    var result = _actualDispatcher.Dispatch<T>(command);

                    // Ended only after the inner call returns, so the duration covers the whole
                    // synchronous dispatch.
                    summaryEntry.End();

                    return result;
                }
                catch (Exception ex)
                {
                    summaryEntry.End(ex);

                    // The failure is recorded and then rethrown with its original stack trace, so
                    // callers see the same exception as they would without the decorator.
                    throw;
                }
            }

            return _actualDispatcher.Dispatch<T>(command);
        }

        public ICommandResponse<TResponse> Dispatch<T, TResponse>(T command)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                var summaryEntry = DispatcherDiagnostics.Instance.Commands.Add(command.GetType().FullName);

                try
                {
                    var result = _actualDispatcher.Dispatch<T, TResponse>(command);

                    summaryEntry.End();

                    return result;
                }
                catch (Exception ex)
                {
                    summaryEntry.End(ex);

                    throw;
                }
            }

            return _actualDispatcher.Dispatch<T, TResponse>(command);
        }

        public async Task<ICommandResponse> DispatchAsync<T>(T command)
        {
            if (Debugger.IsAttached)
            {
                var entry = DispatcherDiagnostics.Instance.Commands.Add(command.GetType().FullName);

                try
                {
                    // Awaiting inside the try times the whole asynchronous operation. It also
                    // catches both a synchronous throw from DispatchAsync and a faulted task.
                    var result = await _actualDispatcher.DispatchAsync<T>(command);

                    entry.End();

                    return result;
                }
                catch (Exception ex)
                {
                    entry.End(ex);
                    throw;
                }
            }

            return await _actualDispatcher.DispatchAsync<T>(command);
        }

        public async Task<ICommandResponse<TResponse>> DispatchAsync<T, TResponse>(T command)
        {
            if (Debugger.IsAttached)
            {
                var entry = DispatcherDiagnostics.Instance.Commands.Add(command.GetType().FullName);

                try
                {
                    var result = await _actualDispatcher.DispatchAsync<T, TResponse>(command);

                    entry.End();

                    return result;
                }
                catch (Exception ex)
                {
                    entry.End(ex);
                    throw;
                }
            }

            return await _actualDispatcher.DispatchAsync<T, TResponse>(command);
        }
    }

    /// <summary>
    /// Wraps a query dispatcher the same way, recording into the Queries summary.
    /// </summary>
    public class DiagnosticQueryDispatcherDecorator : IQueryDispatcher
    {
        private IQueryDispatcher _actualDispatcher;

        public DiagnosticQueryDispatcherDecorator(IQueryDispatcher actualDispatcher) => _actualDispatcher = actualDispatcher;

        public TResult Dispatch<TQuery, TResult>(TQuery query = null)
            where TQuery : class, new()
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // The default null argument is counted under the query's declared type.
                var summaryEntry = DispatcherDiagnostics.Instance.Queries.Add((query?.GetType() ?? typeof(TQuery)).FullName);

                try
                {
                    var result = _actualDispatcher.Dispatch<TQuery, TResult>(query);

                    summaryEntry.End();

                    return result;
                }
                catch (Exception ex)
                {
                    summaryEntry.End(ex);

                    throw;
                }
            }

            return _actualDispatcher.Dispatch<TQuery, TResult>(query);
        }

        public async Task<TResult> DispatchAsync<TQuery, TResult>(TQuery query = null)
            where TQuery : class, new()
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                var entry = DispatcherDiagnostics.Instance.Queries.Add((query?.GetType() ?? typeof(TQuery)).FullName);

                try
                {
                    var result = await _actualDispatcher.DispatchAsync<TQuery, TResult>(query);

                    entry.End();

                    return result;
                }
                catch (Exception ex)
                {
                    entry.End(ex);
                    throw;
                }
            }

            return await _actualDispatcher.DispatchAsync<TQuery, TResult>(query);
        }
    }

    /// <summary>
    /// Wraps an event dispatcher, recording into the Events summary under the event's runtime type
    /// name.
    /// </summary>
    public class DiagnosticEventDispatcherDecorator : IEventDispatcher
    {
        private IEventDispatcher _actualDispatcher;

        public DiagnosticEventDispatcherDecorator(IEventDispatcher actualDispatcher) => _actualDispatcher = actualDispatcher;

        public void RaiseEvent(object @event)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                var entry = DispatcherDiagnostics.Instance.Events.Add(@event.GetType().FullName);

                try
                {
                    _actualDispatcher.RaiseEvent(@event);

                    entry.End();
                }
                catch (Exception ex)
                {
                    entry.End(ex);
                    throw;
                }
                
                // Returns here so the event is not raised a second time by the pass-through call
                // below.
                return;
            }

            _actualDispatcher.RaiseEvent(@event);

        }
        public void RaiseEvent(Func<object> eventFactory)
        {
            // The factory runs at once, with or without a debugger, and its own time is not part
            // of the recorded duration. If it throws, no entry is added.
            object @event = eventFactory.Invoke();

            this.RaiseEvent(@event);
        }

        public async Task RaiseEventAsync(object @event)
        {
            if (Debugger.IsAttached)
            {
                var entry = DispatcherDiagnostics.Instance.Events.Add(@event.GetType().FullName);

                try
                {
                    await _actualDispatcher.RaiseEventAsync(@event);

                    entry.End();
                }
                catch (Exception ex)
                {
                    entry.End(ex);

                    throw;
                }

                // Same early return as the synchronous overload, which keeps the event from being
                // raised twice.
                return;
            }

            await _actualDispatcher.RaiseEventAsync(@event);
        }
        public Task RaiseEventAsync(Func<object> eventFactory)
        {
            // This method is not async, so an exception from the factory is thrown directly to the
            // caller instead of being stored in the returned task.
            object @event = eventFactory.Invoke();

            return this.RaiseEventAsync(@event);
        }
    }
}
