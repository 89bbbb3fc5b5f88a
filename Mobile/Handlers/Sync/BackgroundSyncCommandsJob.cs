/*
 * Sends queued REST commands to the server by dispatching a RestCommandSyncCommand, both every 30
 * seconds and after each RestCommandEnqueuedEvent. Sync runs only when an account is signed in and
 * at least one command still passes the pending filter. The static Syncing flag keeps runs from
 * overlapping across instances and callers. The retry threshold is passed into the command and
 * also used by the filter, so one limit decides both.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Common;
using Common.Background;
using Common.Collections;
using Common.Commands;
using Common.Contracts.Accounts;
using Common.Contracts.Commands;
using Common.Contracts.Connectivity;
using Common.Contracts.Sync;
using Common.Events;
using Common.Queries;
using Shiny;
using Shiny.Notifications;
using Common.Contracts.Data;

namespace Mobile.Handlers.Sync
{
    public class BackgroundSyncCommandsJob : IRecurringBackgroundTask, IEventHandlerAsync<RestCommandEnqueuedEvent>
    {
        private readonly ICommandDispatcher _commandDispatcher;
        private readonly IQueryDispatcher _queryDispatcher;
        private readonly INotificationManager _notifications;
        private int ExceptionRetryThreshold = 20;
        /// <summary>
        /// Each enqueue event hands Sync to this throttle with a one-second span instead of
        /// starting it directly, and HandleAsync returns without waiting for it.
        /// </summary>
        private ThrottledAction _eventThrottle = new ThrottledAction();

        public BackgroundSyncCommandsJob(ICommandDispatcher commandDispatcher, INotificationManager notifications, IQueryDispatcher queryDispatcher)
        {
            _commandDispatcher = commandDispatcher;
            _notifications = notifications;
            _queryDispatcher = queryDispatcher;
        }

        public TimeSpan? Period => TimeSpan.FromSeconds(30);

        public bool RunOnForeground => true;
        /// <summary>
        /// Static guard shared with every instance. It is checked again and set under a lock after
        /// the account query, so only one of two callers that both passed the first check syncs.
        /// </summary>
        public static bool Syncing { get; private set; }
        private static readonly object SyncingLock = new object();

        private async Task Sync()
        {
            // This early exit avoids the account query while a sync is already running.
            if (Syncing)
            {
                return;
            }

            // This return happens before the flag is set, so a missing account never leaves
            // Syncing stuck at true.
            if (await _queryDispatcher.DispatchAsync<CurrentAccountQuery, Xamarin.Auth.Account>(null) == null)
            {
                return;
            }

            lock (SyncingLock)
            {
                if (Syncing)
                {
                    return;
                }

                Syncing = true;
            }
            
            try
            {
                if (await CanSync())
                {
                    await _commandDispatcher.DispatchAsync(new RestCommandSyncCommand {ExceptionRetryThreshold = ExceptionRetryThreshold});
                    await CanSync();
                }
            }
            finally
            {
                // Cleared in finally so that a failing dispatch still lets later ticks and events
                // sync again.
                Syncing = false;
            }
        }

        private async Task<bool> CanSync()
        {
            return (await PendingCommands()).Any();
        }
        
        private async Task<System.Collections.Generic.IEnumerable<RestCommandModel>> PendingCommands()
        {
            var all = (await _queryDispatcher
                .DispatchAsync<RestCommandQuery, Paged<RestCommandModel>>(new RestCommandQuery
                {
                    Dispatched = false
                }));

            // Example: an undispatched command with no ErrorCount is pending, and so is one with
            // ErrorCount 5. One with ErrorCount 20 is dropped, so commands that failed that often
            // stop triggering syncs.
            return all.Where((x) => (!x.IsDispatched && !x.ErrorCount.HasValue) ||
                                    (x.ErrorCount.HasValue && x.ErrorCount.Value < ExceptionRetryThreshold));
        }

        public async Task ExecuteAsync(BackgroundTaskExecutionContext context)
        {
            await Sync();
        }

        public Task HandleAsync(RestCommandEnqueuedEvent raisedEvent)
        {
            _eventThrottle.Throttle(() => Sync(), TimeSpan.FromSeconds(1));
            return Task.CompletedTask;
        }
    }
}
