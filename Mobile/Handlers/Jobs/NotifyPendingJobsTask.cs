/*
 * Keeps a single device notification, id 11500, in step with the number of jobs whose status is
 * New. Its Period is 30 seconds and RunOnForeground is true. It also reruns at once after a
 * JobSaveCommand is dispatched, and after a job sync that saved at least one job. Each run counts
 * new jobs from a default JobListQuery, builds a message and compares it with the static last
 * message, which all instances share. A changed message is sent, and no new jobs cancels the
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Background;
using Common.Contracts.Sync;
using Common.Events;
using Common.Queries;
using Contracts.Commands;
using Contracts.Enumerations;
using Contracts.Models.Mobile;
using Contracts.Queries;
using Shiny.Notifications;

namespace Mobile.Handlers.Jobs
{
    public class NotifyPendingJobsTask : IRecurringBackgroundTask, IEventHandlerAsync<CommandDispatched<JobSaveCommand>>
                                                                 , IEventHandlerAsync<SyncTypeCompleted<JobModel>>
    {
        private readonly INotificationManager _notifications;
        private readonly IQueryDispatcher _queryDispatcher;
        public NotifyPendingJobsTask(INotificationManager notifications, IQueryDispatcher queryDispatcher)
        {
            _notifications = notifications;
            _queryDispatcher = queryDispatcher;
        }
        public TimeSpan? Period => TimeSpan.FromSeconds(30);

        public bool RunOnForeground => true;

        static string _lastMessage = "";

        public async Task ExecuteAsync(BackgroundTaskExecutionContext context)
        {
            // Counts over the paged result, so only jobs the default query returns are counted.
            var newJobCount = (await _queryDispatcher.DispatchAsync<JobListQuery, global::Common.Collections.Paged<JobModel>>(new JobListQuery())).Count(x => x.Status == JobStatus.New);
            
            var notifications = new List<string>();

            if(newJobCount > 0)
            { 
                notifications.Add($"You have {newJobCount} new loads to action");
            }

            var msg = string.Join(Environment.NewLine, notifications.ToArray());

            // Swapped in one step, so two runs at once never both see the old message.
            var lastMessage = Interlocked.Exchange(ref _lastMessage, msg);

            // Zero new jobs cancels on every run, even if nothing is showing.
            if(string.IsNullOrEmpty(msg))
            {
                await _notifications.Cancel(11500);
                Plugin.PushNotification.CrossPushNotification.Current.RemoveNotification(11500);
            }
            else if(msg != lastMessage)
            {
                await _notifications.Send(new Notification()
                {
                    Id = 11500,
                    Title = $"{newJobCount} New Loads",
                    Channel = "New Loads",
                    Android = new AndroidOptions()
                    {
                        UseBigTextStyle = true,
                        OnGoing = true
                    },
                    BadgeCount = newJobCount,
                    Message = msg
                });
            }
        }
        public Task HandleAsync(CommandDispatched<JobSaveCommand> raisedEvent)
        {
            return ExecuteAsync(new BackgroundTaskExecutionContext());
        }

        public Task HandleAsync(SyncTypeCompleted<JobModel> raisedEvent)
        {
            if (raisedEvent.Saved.Count > 0)
            { 
                return ExecuteAsync(new BackgroundTaskExecutionContext());
            }
            return Task.CompletedTask;
        }
    }
}
