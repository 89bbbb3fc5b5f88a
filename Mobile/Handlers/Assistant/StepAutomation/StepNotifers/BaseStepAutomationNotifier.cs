/*
 * Shared flow for step notifiers. On each periodic context event, a notifier whose CanHandle holds
 * raises its prompt. On a tap event, CanHandle is checked again against the tapped context before
 * HandleNotification runs. So a tap is handled only by notifiers whose condition still holds, and
 * every matching notifier reacts.
 */
using Common.Commands;
using Common.Events;
using Common.Queries;
using System;
using System.Threading.Tasks;

namespace Mobile.Handlers.Assistant.StepAutomation.StepNotifers
{
    public abstract class BaseStepAutomationNotifier : IEventHandlerAsync<StepAutomationContext>,
                                                        IEventHandlerAsync<StepAutomationNotificationAction>
    {
        protected ICommandDispatcher CommandDispatcher;
        protected IQueryDispatcher QueryDispatcher;

        protected abstract Task<bool> CanHandle(StepAutomationContext context);
        protected abstract Task RaiseNotification(StepAutomationContext context);
        protected abstract Task HandleNotification(StepAutomationContext context);

        protected BaseStepAutomationNotifier(ICommandDispatcher commandDispatcher, IQueryDispatcher queryDispatcher)
        {
            CommandDispatcher = commandDispatcher;
            QueryDispatcher = queryDispatcher;
        }

        public async Task HandleAsync(StepAutomationContext raisedEvent)
        {
            if (await CanHandle(raisedEvent))
            {
                 await RaiseNotification(raisedEvent);
            }
        }

        public async Task HandleAsync(StepAutomationNotificationAction raisedEvent)
        {
            // The context comes from StepAutomationAssistantTask.CurrentContext at tap time, which
            // is the latest run and not necessarily the one that posted the prompt.
            if (await CanHandle(raisedEvent.Context))
            {
                await HandleNotification(raisedEvent.Context);
            }
        }
    }
}
