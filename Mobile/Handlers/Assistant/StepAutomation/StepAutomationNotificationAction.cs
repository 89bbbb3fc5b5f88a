/*
 * Event raised when the user taps an assistant prompt, carrying the context that the step
 * notifiers check again; the parameterless constructor leaves Context null.
 */
namespace Mobile.Handlers.Assistant.StepAutomation
{
    public class StepAutomationNotificationAction
    {
        public StepAutomationContext Context { get; private set; }
        public StepAutomationNotificationAction(StepAutomationContext context)
        {
            Context = context;
        }

        public StepAutomationNotificationAction()
        {
        }
    }
}
