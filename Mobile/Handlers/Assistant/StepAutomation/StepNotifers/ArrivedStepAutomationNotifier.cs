/*
 * Prompts the driver when the next step is an arrival step and the device is inside that step's
 * geofence. On a tap it opens the comment page for the first unfinished step.
 */
using Common.Commands;
using Common.Contracts.UI.Commands;
using Common.Data;
using Common.Queries;
using Contracts.Enumerations;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using Mobile.Views;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Mobile.Handlers.Assistant.StepAutomation.StepNotifers
{
    public class ArrivedStepAutomationNotifier : BaseStepAutomationNotifier
    {
        public ArrivedStepAutomationNotifier(ICommandDispatcher commandDispatcher, IQueryDispatcher queryDispatcher) : base(commandDispatcher, queryDispatcher)
        {
        }

        protected override async Task<bool> CanHandle(StepAutomationContext context)
        {
            if (context.DestinationStep == null)
                return false;

            // Matches any step type whose text contains "arrived", ignoring case; a step without
            // coordinates never counts as inside.
            if (!context.DestinationStep.JobStep.Type.ToString().ToLowerInvariant().Contains("arrived"))
                return false;
            else if (!context.DestinationStep.IsInsideGeofence(context.CurrentPosition))
                return false;

            return true;
        }

        protected override Task RaiseNotification(StepAutomationContext context)
        {
            // Example: title "Arrived" and name "Depot" give "Have you Arrived at Depot ?"; a
            // blank name gives just "Have you Arrived" with no question mark.
            return context.NotifyAsync(context.DestinationStep.JobStep.Title, $"Have you {context.DestinationStep.JobStep.Title}{(string.IsNullOrWhiteSpace(context.DestinationStep.JobStep.Name)?"":$" at {context.DestinationStep.JobStep.Name} ?")}");
        }

        protected override async Task HandleNotification(StepAutomationContext context)
        {
            var job = await QueryDispatcher.FetchByIdAsync<JobModel>(context.Job.Id);

            if (job == null)
                return;

            // The delayed work is not awaited, so HandleNotification returns before navigation.
            // The comment is set only on the in-memory step of the job given to the page. While
            // that page is open, StepAutomationAssistantTask withholds prompts.
            var task = Task.Delay(1000).ContinueWith(async t =>
            {
                var step = job.GetJobSteps(null).FirstOrDefault(x => !x.Completed);

                if (step == null)
                    return;


                step.Comment = "(N)||*notification opened";

                await CommandDispatcher.DispatchAsync(new global::Common.Contracts.UI.Commands.NavigationCommand(typeof(CommentPage),
                    new object[] { job, step.Id }));

                await CommandDispatcher.DispatchAsync(ToastMessageCommand.Information($"Please capture information for {step.Title}"));
            });
        }
    }
}
