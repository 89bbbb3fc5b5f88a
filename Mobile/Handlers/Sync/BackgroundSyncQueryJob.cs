/*
 * Runs an automatic, non-silent SyncCommand every 15 seconds while a user is signed in, and once
 * about two seconds after each sign-in. The static _signedIn flag, set and cleared by the sign-in
 * and sign-out handlers, gates only the periodic runs. The static Syncing flag stops runs from
 * overlapping. LastAttempt records when a sync last got past the first overlap check, and IsActive
 * tells whether that was within ten minutes.
 */
using Common;
using Common.Background;
using Common.Commands;
using Common.Contracts.Accounts;
using Common.Contracts.Sync;
using Common.Events;
using Common.Queries;
using Shiny;
using Shiny.Notifications;
using System;
using System.Threading.Tasks;
using Common.Xamarin.Forms.Authentication.Contracts.Events;
using Microsoft.AppCenter.Crashes;

namespace Mobile.Handlers.Sync
{
    public class BackgroundSyncQueryJob : IRecurringBackgroundTask, IEventHandlerAsync<SignInEvent>, IEventHandlerAsync<SignOutEvent>
    {
        private readonly ICommandDispatcher _commandDispatcher;
        private readonly IQueryDispatcher _queryDispatcher;
        private readonly INotificationManager _notifications;
        /// <summary>
        /// Static and volatile because the event handlers write it while the scheduled ExecuteAsync
        /// reads it, possibly on other threads.
        /// </summary>
        private static volatile bool _signedIn = false;
        
        public BackgroundSyncQueryJob(ICommandDispatcher commandDispatcher, INotificationManager notifications, IQueryDispatcher queryDispatcher)
        {
            _commandDispatcher = commandDispatcher;
            _notifications = notifications;
            _queryDispatcher = queryDispatcher;
        }

        public TimeSpan? Period => TimeSpan.FromSeconds(15);

        public bool RunOnForeground => true;
        public static bool Syncing { get; private set; }
        private static readonly object SyncingLock = new object();

        public static DateTimeOffset? LastAttempt { get; private set; } = null;
        /// <summary>
        /// With no attempt yet, MinValue makes the span far exceed ten minutes, so the result is
        /// false. An attempt four minutes ago gives true, and one eleven minutes ago gives false.
        /// </summary>
        public static bool IsActive => DateTimeOffset.Now.Subtract(LastAttempt ?? DateTimeOffset.MinValue) < TimeSpan.FromMinutes(10);

        private async Task Sync()
        {
            if (Syncing)
            {
                return;
            }
            
            // Set before the account check, so attempts that stop for lack of an account still
            // count toward IsActive.
            LastAttempt = DateTimeOffset.Now;

            if (await _queryDispatcher.DispatchAsync<CurrentAccountQuery, Xamarin.Auth.Account>(null) == null)
            {
                return;
            }

            // Checked again and set under a lock, so only one of two callers that both passed
            // the first check syncs.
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
                await _commandDispatcher
                    .DispatchAsync(new SyncCommand
                    {
                        Silent = false,
                        Automatic = true
                    });
            }
            finally
            {
                Syncing = false;
            }
        }

        public Task ExecuteAsync(BackgroundTaskExecutionContext context)
        {
            if (!_signedIn)
            {
                return Task.CompletedTask;
            }

            return Sync();
        }

        /// <summary>
        /// Returns at once. Unwrap makes the fault continuation watch Sync's own task, so an
        /// exception thrown inside Sync reaches Crashes.TrackError instead of going unobserved.
        /// </summary>
        public Task HandleAsync(SignInEvent raisedEvent)
        {
            _signedIn = true;

            //a fresh sign in should trigger a sync as we could have been offline
            Task.Delay(2000).ContinueWith((ac) => Sync()).Unwrap()
                .ContinueWith(x => Crashes.TrackError(x.Exception), TaskContinuationOptions.OnlyOnFaulted);

            return Task.CompletedTask;
        }

        public Task HandleAsync(SignOutEvent raisedEvent)
        {
            // Stops periodic runs only. A sync already in progress, or the delayed sign-in sync,
            // still runs, since Sync itself never reads _signedIn.
            _signedIn = false;
            return Task.CompletedTask;
        }
    }
}
