/*
 * Handles the event raised when a user opens a push notification. HandleAsync returns an already
 * completed task, so opening a notification does no work here and raises no further command or
 * event.
 */
using Common;
using Common.Commands;
using Common.Contracts.PushNotifications;
using Common.Events;
using Common.Queries;
using Contracts.Commands;
using Contracts.Enumerations;
using Contracts.Models.Mobile;
using System.Threading.Tasks;

namespace Mobile.Handlers.Jobs
{
    public class JobReadOnPushEventHandler : IEventHandlerAsync<PushNotificationOpenedEvent>
    {
        private readonly IRepository<JobModel> _repository;
        private readonly ICommandDispatcher _commandDispatcher;
        public JobReadOnPushEventHandler(IRepository<JobModel> repository, ICommandDispatcher commandDispatcher)
        {
            _repository = repository;
            _commandDispatcher = commandDispatcher;
        }
        public Task HandleAsync(PushNotificationOpenedEvent raisedEvent)
        {
            return Task.CompletedTask;
        }
    }
}
