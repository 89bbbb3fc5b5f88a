/*
 * Declares an asynchronous notice carrying a title, a message and a step automation context.
 */
using System.Threading.Tasks;

namespace Mobile.Handlers.Assistant.StepAutomation
{
    public interface IStepAutomationNotifier
    {
        Task NotifyAsync(string title, string message, StepAutomationContext context);
    }
}
