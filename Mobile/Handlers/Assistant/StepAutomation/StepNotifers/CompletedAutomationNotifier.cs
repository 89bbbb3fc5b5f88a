/*
 * Asks the driver to close the job once all its steps are done. On a tap it saves the job as
 * completed and reports the outcome in a toast.
 */
using Common.Commands;
using Common.Contracts.UI.Commands;
using Common.Queries;
using Contracts.Commands;
using Contracts.Enumerations;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Mobile.Handlers.Assistant.StepAutomation.StepNotifers
{
    public class CompletedAutomationNotifier : BaseStepAutomationNotifier
    {
        public CompletedAutomationNotifier(ICommandDispatcher commandDispatcher, IQueryDispatcher queryDispatcher) : base(commandDispatcher, queryDispatcher)
        {
        }
        
        protected override async Task<bool> CanHandle(StepAutomationContext context)
        {
            // All is true for an empty step list too. Once every step is done, DestinationStep is
            // null, so the arrival and capture notifiers stay quiet and only this one prompts.
            return context.Job.GetJobSteps(null).All(js => js.Completed);
        }

        protected override Task RaiseNotification(StepAutomationContext context)
        {
            return context.NotifyAsync($"Completed {context.Job.LoadNumber}", $"Have you completed {context.Job.LoadNumber} ?");
        }

        protected override async Task HandleNotification(StepAutomationContext context)
        {
            // The save is marked Offline with the current UTC time; TelemetaryTrackingTask also
            // treats a JobSaveCommand as a trigger for an extra telemetry run.
            var result = await CommandDispatcher.DispatchAsync(new JobSaveCommand
            {
                Id = context.Job.Id,
                JobStatus = JobStatus.Completed,
                NotificationRead = context.Job.NotificationRead,
                Offline = true,
                LastUpdated = DateTimeOffset.UtcNow

            });

            if (result.Success)
            {
                await CommandDispatcher.DispatchAsync(ToastMessageCommand.Success($"{context.Job.LoadNumber} has been completed!"));
            }
            else
            {
                await CommandDispatcher.DispatchAsync(ToastMessageCommand.Warning($"There was a problem completing {context.Job.LoadNumber}"));
            }
        }
    }
}
