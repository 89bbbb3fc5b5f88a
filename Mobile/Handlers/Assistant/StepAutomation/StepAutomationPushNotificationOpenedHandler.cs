/*
 * Turns a tap on an assistant prompt into a StepAutomationNotificationAction event for the latest
 * step-automation context, then removes the prompt.
 */
using Common.Forms;

using Common.Contracts.PushNotifications;
using Common.Events;
using System;
using System.Threading.Tasks;

namespace Mobile.Handlers.Assistant.StepAutomation
{
    public class StepAutomationPushNotificationOpenedHandler : IEventHandlerAsync<PushNotificationOpenedEvent>
    {
        IEventDispatcher _eventDispatcher;
        public StepAutomationPushNotificationOpenedHandler(IEventDispatcher eventDispatcher)
        {
            _eventDispatcher = eventDispatcher;
        }

        /// <summary>
        /// Static, so the ten-second throttle passed below is shared by all instances of this
        /// handler.
        /// </summary>
        static ThrottledAction RaiseEvent = new ThrottledAction(true);
        public async Task HandleAsync(PushNotificationOpenedEvent raisedEvent)
        {
            // Only notifications whose data carries the "step-automation" key, set by
            // StepAutomationAssistantTask.NotifyAsync, are handled here.
            if (raisedEvent.Data.ContainsKey("step-automation"))
            {
                await RaiseEvent.Throttle(async () =>
                {
                    await _eventDispatcher.RaiseEventAsync(new StepAutomationNotificationAction(StepAutomationAssistantTask.CurrentContext));

                    StepAutomationAssistantTask.CurrentNotification?.Item3();
                }, TimeSpan.FromSeconds(10));
            }
        }
    }
}
