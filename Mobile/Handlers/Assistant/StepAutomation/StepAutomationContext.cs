/*
 * Extends the assistant snapshot with the notifier that posts prompts. A step notifier calls
 * NotifyAsync on the context, and the task receives the context back to check that it comes from
 * its latest run.
 */
using Contracts.Models.Mobile;
using Shiny.Locations;
using System;
using System.Threading.Tasks;

namespace Mobile.Handlers.Assistant.StepAutomation
{
    public class StepAutomationContext : AssistantContext
    {
        IStepAutomationNotifier Notifier { get; set; }

        public StepAutomationContext(IStepAutomationNotifier notifier,
             JobModel job, Position currentPosition, Tuple<DateTimeOffset, Position> previousPosition) 
            : base(job, currentPosition, previousPosition)
        {
            Notifier = notifier;
        }

        public Task NotifyAsync(string title, string message)
        {
            return Notifier.NotifyAsync(title, message, this);
        }
    }
}
