/*
 * Drives the step-automation reminders: every two minutes it raises the in-progress job's context
 * as an event, and the step notifiers decide whether to prompt. It owns the single assistant
 * notification that they post through NotifyAsync. An identical prompt keeps its first send time;
 * after an hour unanswered it is cleared and the step is stamped with a no-activity comment.
 * Opening any push notification pauses prompting, using static flags shared by all instances.
 */
using Common;
using Common.Collections;
using Common.Commands;
using Common.Contracts.PushNotifications;
using Common.Data;
using Common.Events;
using Common.Forms;
using Common.Queries;
using Common.Services;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using Contracts.Queries;
using Mobile.Handlers.Assistant.StepAutomation.StepNotifers;
using Mobile.Handlers.Authentication;
using Mobile.Services;
using Mobile.Views;
using Plugin.Iconize;
using Plugin.PushNotification;
using Shiny;
using Shiny.Locations;
using Shiny.Notifications;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Mobile.Handlers.Assistant.StepAutomation
{
    public class StepAutomationAssistantTask : AssistantTask<StepAutomationContext>, 
                                                IStepAutomationNotifier,
                                                IEventHandlerAsync<PushNotificationOpenedEvent>
    {
        protected readonly INotificationManager _notifications;

        protected readonly ICommandDispatcher _commandDispatcher;
        protected readonly IEventDispatcher _eventDispatcher;
        protected readonly IViewAccessor _viewAccessor;

        private static readonly TimeSpan Interval = TimeSpan.FromMinutes(2);
        private static readonly TimeSpan NotificationTimeout = TimeSpan.FromMinutes(60);
        private static readonly TimeSpan NotificationOpenedWait = TimeSpan.FromMinutes(5);

        public StepAutomationAssistantTask(IQueryDispatcher queryDispatcher,
                                            INotificationManager notifications,
                                            ICommandDispatcher commandDispatcher,
                                            IEventDispatcher eventDispatcher,
                                            IViewAccessor viewAccessor) : base(queryDispatcher)
        {
            _notifications = notifications;

            _commandDispatcher = commandDispatcher;
            _eventDispatcher = eventDispatcher;
            _viewAccessor = viewAccessor;
        }
        /// <summary>
        /// Holds when the current prompt was first sent, the notification itself, and an action
        /// that removes it; StepAutomationPushNotificationOpenedHandler invokes that action after a
        /// tap.
        /// </summary>
        internal static Tuple<DateTimeOffset, Notification, Action> CurrentNotification { get; set; }
        /// <summary>
        /// The latest raised context, read by StepAutomationPushNotificationOpenedHandler to build
        /// the tap event.
        /// </summary>
        public static StepAutomationContext CurrentContext { get; set; }
        public override TimeSpan? Period => Interval;

        protected override Task RunAsync(StepAutomationContext context)
        {
            // The base task may run once more for a job that left InProgress; such runs stop here,
            // so no prompt is raised for that job.
            if (context.Job == null || context.Job.Status != Contracts.Enumerations.JobStatus.InProgress)
                return Task.CompletedTask;

            CurrentContext = context;
            return _eventDispatcher.RaiseEventAsync(context);
        }

        protected override StepAutomationContext CreateContext(AssistantContext context)
        {
            return new StepAutomationContext(this, context.Job, context.CurrentPosition, context.PreviousPosition);
        }

        private void ClearNotification()
        {
            // The local and the push notification both use id 1200, so one call removes whichever
            // is showing.
            _notifications.Cancel(1200);

            CrossPushNotification.Current.RemoveNotification(1200);

            CurrentNotification = null;
        }

        public async Task NotifyAsync(string title, string message, StepAutomationContext context)
        {
            if (_pause)
            {
                ClearNotification();
                return;
            }

            var channel = "Assistant";
            // The "step-automation" key is what StepAutomationPushNotificationOpenedHandler looks
            // for to recognise a tap on this prompt.
            var payload = new Dictionary<string, string>
            {
                { "step-automation", "" }
            };

            var notification = new Notification
            {
                Id = 1200,
                Title = title,
                Channel = channel,
                Android = new AndroidOptions
                {
                    AutoCancel = false
                },
                Payload = payload,
                BadgeCount = 1,
                Message = message
            };


            // Only the context of this task's latest run may prompt; a stale one clears the prompt
            // instead.
            if (context.Id != Context.Id)
            {
                ClearNotification();
                return;
            }

            // While CommentPage is the current view, no prompt is shown and any existing one is
            // removed.
            if (_viewAccessor.View is CommentPage)
            {
                ClearNotification();
                return;
            }

            // When the title and message match the showing prompt, the original send time is kept
            // so its age accumulates across runs, and nothing is re-sent. With a two-minute
            // interval, thirty unchanged runs reach the 60-minute timeout. The prompt is then
            // removed, and the next run sends a fresh one, restarting the clock.
            if (CurrentNotification != null && !_pause && CurrentNotification.Item2.Title == notification.Title && CurrentNotification.Item2.Message == notification.Message)
            {
                CurrentNotification = new Tuple<DateTimeOffset, Notification, Action>(CurrentNotification.Item1, notification, () => {
                    _notifications.Cancel(1200);

                    CrossPushNotification.Current.RemoveNotification(1200);

                    CurrentNotification = null;
                });

                var notificationLife = DateTimeOffset.Now.Subtract(CurrentNotification.Item1);

                var job = await _queryDispatcher.FetchByIdAsync<JobModel>(context.Job.Id);

                // The job is fetched again so the step's completion and comment come from the
                // stored copy rather than this run's snapshot.
                var step = context.DestinationStep == null ? null : job.GetJobSteps(null).GetByModel(context.DestinationStep.JobStep);

                if (step != null)
                {
                    if (!step.Completed)
                    {
                        if (notificationLife >= NotificationTimeout)
                        {
                            CurrentNotification.Item3();

                            // A comment containing "*" was written by the assistant, any other
                            // by the driver; LastUpdated is reset only when there is no comment,
                            // so the idle time measures from the driver's last own edit.
                            if (string.IsNullOrEmpty(step.Comment))
                                step.LastUpdated = DateTime.Now;

                            var lastUpdated = DateTimeOffset.Now.Subtract(step.LastUpdated);

                            // Checked again because a notification may have been opened during the
                            // awaits above.
                            if (!_pause)
                            {
                                // An empty ToReadableString result gives "(no activity yet)";
                                // otherwise the elapsed time is spelled into the comment.
                                var noRead = lastUpdated.ToReadableString() == string.Empty ? $"yet" : $"for {lastUpdated.ToReadableString()}";

                                var comment = $"(N)||*(no activity {noRead})";

                                // The step is saved only when the text changes, so repeated
                                // timeouts with the same idle text dispatch nothing.
                                if (comment != step.Comment)
                                {
                                    step.Comment = comment;

                                    await _commandDispatcher.DispatchAsync((IJobStepDetail)step);
                                }
                            }
                        }
                    }
                    else
                    {
                        CurrentNotification.Item3();
                    }
                }
                else if (notificationLife >= NotificationTimeout)
                {
                    CurrentNotification.Item3();
                }
            }
            else
            {
                // A different prompt replaces the current one: the old one is removed, and the new
                // one is stored with the current time before it is sent.
                CurrentNotification?.Item3?.Invoke();

                CurrentNotification = new Tuple<DateTimeOffset, Notification, Action>(DateTimeOffset.Now, notification, () =>
                {
                    ClearNotification();
                });

                await _notifications.Send(CurrentNotification.Item2);
            }
        }

        /// <summary>
        /// Static, so the pause flag and the open counter are shared by every instance.
        /// </summary>
        static bool _pause = false;
        static int _opens = 0;
        /// <summary>
        /// Opening a notification pauses reminders for five minutes from the latest open; the
        /// timer runs in the background and is not awaited.
        /// </summary>
        public Task HandleAsync(PushNotificationOpenedEvent raisedEvent)
        {
            _pause = true;
            var open = System.Threading.Interlocked.Increment(ref _opens);

            // Each open captures its own count, and only the timer whose count is still the latest
            // lifts the pause. Example: opens at minutes 0 and 3 get counts 1 and 2. The first
            // timer ends at minute 5 with _opens at 2 and leaves the pause; the second ends at
            // minute 8 and lifts it. Any opened push notification pauses prompting, not only
            // assistant prompts.
            var task = Task.Run(async () =>
            {
                await Task.Delay(NotificationOpenedWait);
                if (open == _opens)
                    _pause = false;
            });

            return Task.CompletedTask;
        }
    }
}
