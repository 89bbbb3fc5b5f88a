/*
 * Offers to complete a ContainerOffloaded job step and records the answer. RaiseNotification asks
 * whether the container was offloaded. HandleNotification marks the step complete with the device
 * position and timestamps, dispatches it and reports the result by toast. After a delay it opens
 * the step checklist for the job that was fetched before the update.
 */
using Common.Commands;
using Common.Contracts.UI.Commands;
using Common.Queries;
using Contracts.Enumerations.Mobile;
using Contracts.Models.Mobile;
using Contracts.Queries;
using Mobile.Views;
using Shiny.Locations;
using System;
using System.Threading.Tasks;

namespace Mobile.Handlers.Assistant.StepAutomation.StepNotifers
{
    /// <summary>
    /// Offers to mark a ContainerOffloaded step done by asking whether the container was offloaded.
    /// </summary>
    public class OffloadedAutomationNotifier : BaseStepAutomationNotifier
    {
        public OffloadedAutomationNotifier(ICommandDispatcher commandDispatcher, IQueryDispatcher queryDispatcher) : base(commandDispatcher, queryDispatcher)
        {
        }
        /// <summary>
        /// Any ContainerOffloaded destination qualifies; unlike the en-route notifier there is no geofence
        /// check.
        /// </summary>
        protected override async Task<bool> CanHandle(StepAutomationContext context)
        {
            if (context.DestinationStep == null)
            {
                return false;
            }

            if (context.DestinationStep.JobStep.Type != JobStepType.ContainerOffloaded)
            {
                return false;
            }

            return true;
        }

        protected override Task RaiseNotification(StepAutomationContext context)
        {
            // The notification title is the step's own title; the question text is fixed.
            return context.NotifyAsync(context.DestinationStep.JobStep.Title, "Have you offloaded your container ?");

        }

        protected override async Task HandleNotification(StepAutomationContext context)
        {
            var currentLocation = await QueryDispatcher.DispatchAsync<FetchLocationQuery, Position>(new FetchLocationQuery());
            // The job is fetched by id before the step is saved; a null result only suppresses the
            // later navigation.
            var job = await QueryDispatcher.FetchByIdAsync<Contracts.Models.Mobile.JobModel>(context.Job.Id);

            Contracts.Interfaces.IJobStepDetail step = context.DestinationStep.JobStep;

            // The completion fields set here are the position as "latitude,longitude" or null,
            // LastUpdated in local time, CompletedDate in UTC, and Completed set to true.
            step.Comment = "(N)||notification accepted (yes)";
            step.DeviceGpsLocation = currentLocation == null ? null : $"{currentLocation.Latitude},{currentLocation.Longitude}";
            step.LastUpdated = DateTime.Now;
            step.Completed = true;
            step.CompletedDate = DateTime.UtcNow;

            // The step itself is dispatched as the command, and result.Success alone chooses
            // between the success toast and the warning toast.
            var result = await CommandDispatcher.DispatchAsync(step);

            if (result.Success)
            {
                await CommandDispatcher.DispatchAsync(ToastMessageCommand.Success($"You have responded 'Yes' to {step.Title} at {step.Name}"));
            }
            else
            {
                await CommandDispatcher.DispatchAsync(ToastMessageCommand.Warning($"There was a problem responding for {step.Title}"));
            }

            // Navigation runs about 1.5 seconds later without being awaited, so the method returns
            // as soon as the toast is dispatched.
            Task.Delay(1500).ContinueWith(async t =>
            {
                // Background taks, we don't want the user to sit around waiting for the api to complete before being allowed back to the the required view.
                if (job is null)
                {
                    return;
                }

                await CommandDispatcher.DispatchAsync(new NavigationCommand(typeof(StepChecklistPage), job));
            });

        }
    }



}
