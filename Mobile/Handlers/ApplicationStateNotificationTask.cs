/*
 * Builds a status notification every 10 seconds from three sources, in this order: job counts by
 * status, the REST API's online state, and the number of queued REST commands still due for
 * sending. The online state comes from the static _connected flag. HandleAsync sets that flag on
 * each ApiConnectivityChangedEvent, and ExecuteAsync only reads it. _lastMessage holds the
 * previous text, so the notification is re-sent only when its text changes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Background;
using Common.Collections;
using Common.Contracts.Accounts;
using Common.Contracts.Commands;
using Common.Contracts.Connectivity;
using Common.Events;
using Common.Queries;
using Mobile.Handlers.Sync;
using Shiny;
using Shiny.Notifications;
using Mobile.Handlers;
using Contracts.Commands;
using Contracts.Models.Mobile;
using Contracts.Queries;
using System.Collections.Generic;

namespace Mobile.Handlers
{
    public class ApplicationStateNotificationTask : IRecurringBackgroundTask, IEventHandlerAsync<ApiConnectivityChangedEvent>
    {
        private readonly IQueryDispatcher _queryDispatcher;
        private readonly INotificationManager _notifications;
        /// <summary>
        /// Static, so every instance reads the value set by the last connectivity event. It starts
        /// false, so the text says Offline until the first event arrives.
        /// </summary>
        private static bool _connected;
        /// <summary>
        /// Same value of 20 as BackgroundSyncCommandsJob uses, so the pending count shown matches
        /// the commands that job still tries to send.
        /// </summary>
        private int ExceptionRetryThreshold = 20;
        private string _lastMessage = "";

        public ApplicationStateNotificationTask(IQueryDispatcher queryDispatcher, INotificationManager notifications)
        {
            _queryDispatcher = queryDispatcher;
            _notifications = notifications;
        }

        public TimeSpan? Period => TimeSpan.FromSeconds(10);
        public bool RunOnForeground => true;

        public async Task ExecuteAsync(BackgroundTaskExecutionContext context)
        {
            var texts = new List<string>();
            texts.AddRange(await JobsText());
            texts.AddRange(await ConnectivityState());
            texts.AddRange(await PendingCommandsText());

            var message = string.Join(Environment.NewLine, texts.ToArray());

            // The previous text is copied before _lastMessage is overwritten so this run can
            // compare against it. Example: if "Jobs (New): 2", "Server : Online" and "Pending : 1
            // items" joined by newlines equals last run's text, nothing is sent.
            var last = _lastMessage;

            _lastMessage = message;
            
            if (string.IsNullOrEmpty(message))
            {
                // Send and Cancel use the same id 10000, so each Send replaces the one
                // notification and Cancel removes it.
                await _notifications.Cancel(10000);
            }
            else if (message != last)
            {
                await _notifications.Send(new Shiny.Notifications.Notification()
                {
                    Id = 10000,
                    Title = null,
                    Channel = "Service",
                    Android = new AndroidOptions()
                    {
                        UseBigTextStyle = true,
                        ShowWhen = false
                    },
                    Message = message
                });
            }
        }

        private async Task<string[]> PendingCommandsText()
        {
            // A command counts when it is undispatched with no error count, or when its error
            // count is below the threshold. For example, ErrorCount 19 counts and 20 does not, and
            // the second clause does not look at IsDispatched.
            var pending = (await _queryDispatcher
                    .DispatchAsync<RestCommandQuery, Paged<RestCommandModel>>(new RestCommandQuery
                    {
                        Dispatched = false
                    }))
                .Where((x) => (!x.IsDispatched && !x.ErrorCount.HasValue) ||
                              (x.ErrorCount.HasValue && x.ErrorCount.Value < ExceptionRetryThreshold))
                .Count();

            return pending > 0
                ? new []{$"Pending : {pending} items"}
                : new string[0];
        }

        private async Task<string[]> JobsText()
        {
            var jobs = await _queryDispatcher.DispatchAsync<JobListQuery, Paged<JobModel>>(new JobListQuery());

            // Counts run over whatever a JobListQuery with default values returns. Other statuses
            // are ignored, and a zero count produces no line.
            var inProgress = jobs.Count((x) => x.Status == Contracts.Enumerations.JobStatus.InProgress);
            var queued = jobs.Count((x) => x.Status == Contracts.Enumerations.JobStatus.New);
            var accepted = jobs.Count((x) => x.Status == Contracts.Enumerations.JobStatus.Accepted);

            var items = new List<string>();

            if (inProgress > 0)
            {
                items.Add($"Jobs (In Progress): {inProgress}");
            }

            if (queued > 0)
            {
                items.Add($"Jobs (New): {queued}");
            }

            if (accepted > 0)
            {
                items.Add($"Jobs (Accepted): {accepted}");
            }

            return items.ToArray();
        }

        private async Task<string[]> ConnectivityState()
        {
            return new[] {"Server : " + (_connected ? "Online" : "Offline")};
        }

        public Task HandleAsync(ApiConnectivityChangedEvent raisedEvent)
        {
            _connected = raisedEvent.RestApi.IsOnline;

            return Task.CompletedTask;
        }
    }
}
