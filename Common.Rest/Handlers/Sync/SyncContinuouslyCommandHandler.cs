/*
 * Starts and stops the ContinuousSync and RestCommandSyncTimer singletons together. It also pauses
 * or resumes them when any API's connectivity changes.
 */
using Common.Commands;
using Common.Contracts.Connectivity;
using Common.Contracts.Sync;
using Common.Events;
using System.Timers;
using System.Threading.Tasks;

namespace Common.Handlers.Sync
{
    public class SyncContinuouslyCommandHandler :
        ICommandHandlerAsync<SyncContinuouslyCommand>,
        ICommandHandlerAsync<SyncContinuouslyStopCommand>,
        IEventHandlerAsync<ApiConnectivityChangedEvent>
    {
        private readonly ICommandDispatcher _commandDispatcher;

        public SyncContinuouslyCommandHandler(ICommandDispatcher commandDispatcher)
        {
            _commandDispatcher = commandDispatcher;
        }


        public Task ExecuteAsync(SyncContinuouslyCommand command)
        {
            // Both singletons receive the command and dispatcher here. The connectivity handler
            // later restarts them through the parameterless Start.
            ContinuousSync.Instance.Start(command, _commandDispatcher);
            RestCommandSyncTimer.Instance.Start(command, _commandDispatcher);
            return Task.CompletedTask;
        }

        public Task ExecuteAsync(SyncContinuouslyStopCommand command)
        {
            ContinuousSync.Instance.Stop();
            RestCommandSyncTimer.Instance.Stop();
            return Task.CompletedTask;
        }


        /// <summary>
        /// Setting this static to false makes connectivity events have no effect on either
        /// singleton.
        /// </summary>
        public static bool ApiConnectivitySensitive = true;
        /// <summary>
        /// Each singleton is touched only while its static Enabled is true. An event saying any one
        /// API went offline stops it, and an event saying any API came online starts it.
        /// </summary>
        public Task HandleAsync(ApiConnectivityChangedEvent raisedEvent)
        {
            if (!ApiConnectivitySensitive)
            {
                return Task.CompletedTask;
            }
            if (RestCommandSyncTimer.Enabled)
            {
                if (!raisedEvent.RestApi.IsOnline)
                {
                    RestCommandSyncTimer.Instance?.Stop();
                }
                else
                {
                    RestCommandSyncTimer.Instance?.Start();
                }
            }

            if (ContinuousSync.Enabled)
            {
                if (!raisedEvent.RestApi.IsOnline)
                {
                    ContinuousSync.Instance?.Stop();
                }
                else
                {
                    ContinuousSync.Instance?.Start();
                }
            }
            return Task.CompletedTask;
        }
    }
}
