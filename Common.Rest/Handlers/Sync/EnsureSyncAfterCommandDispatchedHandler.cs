/*
 * Dispatches an automatic, non-fresh, non-silent SyncCommand after a REST command, or a batch of
 * them, has been processed, but only when an offline-first API handles that work. The
 * single-command handler tests the processed command instance. The batch handler fires when one
 * API is offline-first and can handle at least one command in the batch. Each event dispatches at
 * most one SyncCommand.
 */
namespace Common.Handlers.Sync
{
    using Common.Commands;
    using Contracts.Commands;
    using Contracts.Connectivity;
    using Contracts.Sync;
    using Events;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class EnsureSyncAfterCommandDispatchedHandler :
        IEventHandlerAsync<RestCommandProcessedEvent>,
        IEventHandlerAsync<RestCommandBatchProcessedEvent>
    {
        private readonly ICommandDispatcher _commandDispatcher;
        private readonly IEnumerable<IRestApi> _restApis;

        public EnsureSyncAfterCommandDispatchedHandler(
            ICommandDispatcher commandDispatcher,
            IEnumerable<IRestApi> restApis)
        {
            _commandDispatcher = commandDispatcher;
            _restApis = restApis;
        }

        public async Task HandleAsync(RestCommandProcessedEvent raisedEvent)
        {
            // Both conditions must hold for the same API: an API that can handle the command but
            // is not offline-first does not trigger a sync.
            if (_restApis.Any(x => x.CanHandle(raisedEvent.RestCommand.CommandInstance)
                && x.GetOfflineBehaviour() == OfflineRestApiBehaviour.OfflineFirst))

                // dispatch sync command
                await _commandDispatcher.DispatchAsync(new SyncCommand
                {
                    Fresh = false,
                    Silent = false,
                    Automatic = true
                });
        }

        public async Task HandleAsync(RestCommandBatchProcessedEvent raisedEvent)
        {
            // One matching command is enough: a batch of ten commands in which only one goes to an
            // offline-first API still dispatches a single sync.
            if (_restApis.Any(x => raisedEvent.RestCommands.Any(rc => x.CanHandle(rc.CommandInstance))
                && x.GetOfflineBehaviour() == OfflineRestApiBehaviour.OfflineFirst))

                // dispatch sync command
                await _commandDispatcher.DispatchAsync(new SyncCommand
                {
                    Fresh = false,
                    Silent = false,
                    Automatic = true
                });
        }
    }
}
