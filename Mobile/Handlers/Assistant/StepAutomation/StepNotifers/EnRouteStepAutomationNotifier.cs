/*
 * Offers to complete an en-route job step and records the answer when the user accepts. CanHandle
 * picks destination steps whose type name contains "enroute" and skips them while the position is
 * still inside the source step's geofence. HandleNotification marks the step complete with
 * position and timestamps, dispatches it, shows a toast with the outcome and later opens the job's
 * step checklist.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Commands;
using Common.Contracts.UI.Commands;
using Common.Queries;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using Contracts.Queries;
using Mobile.Views;
using Shiny.Locations;

namespace Mobile.Handlers.Assistant.StepAutomation.StepNotifers
{
    public class  EnRouteStepAutomationNotifier: BaseStepAutomationNotifier
    {

        public EnRouteStepAutomationNotifier(ICommandDispatcher commandDispatcher, IQueryDispatcher queryDispatcher) : base(commandDispatcher, queryDispatcher)
        {
        }

        protected override async Task<bool> CanHandle(StepAutomationContext context)
        {
            if (context.DestinationStep == null)
            {
                return false;
            }

            // Matching on the lower-cased type name admits any step type whose name contains
            // "enroute" in any letter case.
            var jobStepType = context.DestinationStep.JobStep.Type.ToString().ToLowerInvariant();

           

            if (!jobStepType.Contains("enroute"))
            {
                return false;
            }

            //Enroute step when not matching the criteria below.
            if (context.SourceStep != null)
            {
                // Only a source step that has a geofence containing the current position blocks
                // the notification; having no source step, or a source step without a geofence,
                // lets it through.
                if (context.SourceStep.HasGeofence)
                {
                    if (context.SourceStep.IsInsideGeofence(context.CurrentPosition))
                    {
                        return false;
                    }
                }


            }

            return true;
        }

        protected override Task RaiseNotification(StepAutomationContext context)
        {
            // E.g. Title "En route" and Name "Depot" give "Are you En route at Depot ?"; a blank
            // Name drops the whole " at ... ?" suffix.
            return context.NotifyAsync(context.DestinationStep.JobStep.Title, $"Are you {context.DestinationStep.JobStep.Title}{(string.IsNullOrWhiteSpace(context.DestinationStep.JobStep.Name) ? string.Empty : $" at {context.DestinationStep.JobStep.Name} ?")}");

        }

        protected override async Task HandleNotification(StepAutomationContext context)
        {
            var currentLocation = await QueryDispatcher.DispatchAsync<FetchLocationQuery, Position>(new FetchLocationQuery());
            // The job is read before the step update is dispatched, and this earlier copy is the
            // one passed to navigation.
            var job = await QueryDispatcher.FetchByIdAsync<Contracts.Models.Mobile.JobModel>(context.Job.Id);

            IJobStepDetail step = context.DestinationStep.JobStep;

            step.Comment = "(N)||*notification accepted (yes)";
            // The position is stored as "latitude,longitude", or null when none is available;
            // LastUpdated uses local time while CompletedDate uses UTC.
            step.DeviceGpsLocation = currentLocation == null ? null : $"{currentLocation.Latitude},{currentLocation.Longitude}";
            step.LastUpdated = DateTime.Now;
            step.Completed = true;
            step.CompletedDate = DateTime.UtcNow;

            var result = await CommandDispatcher.DispatchAsync(step);

            if (result.Success)
            {
                await CommandDispatcher.DispatchAsync(ToastMessageCommand.Success($"You have responded 'Yes' to {step.Title} at {step.Name}"));
                
            }
            else
            {
                await CommandDispatcher.DispatchAsync(ToastMessageCommand.Warning($"There was a problem responding for {step.Title}"));
            }

            // The delayed navigation is not awaited, so this method returns right after the toast
            // while the checklist opens about 1.5 seconds later.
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
