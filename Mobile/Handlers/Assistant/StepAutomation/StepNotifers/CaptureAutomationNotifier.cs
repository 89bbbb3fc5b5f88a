/*
 * Prompts the driver whenever the next step is a capture step, with no location condition. On a
 * tap it opens the comment page for the first unfinished step after a short delay.
 */
using Common.Commands;
using Common.Contracts.UI.Commands;
using Common.Data;
using Common.Queries;
using Common.Services;
using Contracts.Enumerations;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using Contracts.Queries;
using Mobile.Views;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Mobile.Handlers.Assistant.StepAutomation.StepNotifers
{
    public class CaptureAutomationNotifier : BaseStepAutomationNotifier
    {
        public CaptureAutomationNotifier(ICommandDispatcher commandDispatcher, IQueryDispatcher queryDispatcher) : base(commandDispatcher, queryDispatcher)
        {
        }
        
        protected override async Task<bool> CanHandle(StepAutomationContext context)
        {
            if (context.DestinationStep == null)
                return false;

            // Any step type whose lowercased text contains "capture" matches, so the step
            // qualifies on every run while it stays next, regardless of position.
            if (!context.DestinationStep.JobStep.Type.ToString().ToLowerInvariant().Contains("capture"))
                return false;

            return true;
        }
        protected override Task RaiseNotification(StepAutomationContext context)
        {
            // Example: title "Load" and name "Depot" yield "Are you doing Load at Depot ?".
            return context.NotifyAsync(context.DestinationStep.JobStep.Title, $"Are you doing {context.DestinationStep.JobStep.Title}{(string.IsNullOrWhiteSpace(context.DestinationStep.JobStep.Name) ? "" : $" at {context.DestinationStep.JobStep.Name} ?")}");
        }

        protected override async Task HandleNotification(StepAutomationContext context)
        {
            var job = await QueryDispatcher.FetchByIdAsync<JobModel>(context.Job.Id);

            if (job == null)
                return;

            // The 1.5-second delay is not awaited, and the step picked is the first unfinished one
            // in the job's step list. Its comment is changed only in memory before the job goes to
            // CommentPage.
            var task = Task.Delay(1500).ContinueWith(async t =>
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
