/*
 * Replays stored REST commands that have not been dispatched, oldest first. It queries for
 * undispatched commands and drops those whose error count has reached the retry threshold. It
 * orders the rest by CreatedOn, and before dispatching each one it re-reads it by identifier, so a
 * command that was handled or failed in the meantime is skipped.
 */
namespace Common.Handlers.Sync
{
    using Collections;
    using Common.Commands;
    using Contracts.Commands;
    using Common.Queries;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    public class RestCommandSyncCommandHandler : ICommandHandlerAsync<RestCommandSyncCommand>
    {
        private readonly IQueryDispatcher _queryDispatcher;
        private readonly ICommandDispatcher _commandDispatcher;

        public RestCommandSyncCommandHandler(
            IQueryDispatcher queryDispatcher,
            ICommandDispatcher commandDispatcher)
        {
            _queryDispatcher = queryDispatcher;
            _commandDispatcher = commandDispatcher;
        }

        public async Task ExecuteAsync(RestCommandSyncCommand c)
        {
            var commandsPaged = await _queryDispatcher.DispatchAsync<RestCommandQuery, Paged<RestCommandModel>>(new RestCommandQuery
            {
                Dispatched = false
            });

            // Eligible: never dispatched, and never failed or failed fewer times than the
            // threshold. A threshold of zero or less excludes every failed command.
            Func<RestCommandModel, bool> filter = (x) => !x.IsDispatched && (!x.ErrorCount.HasValue
                || x.ErrorCount.Value < c.ExceptionRetryThreshold);
            var ordered = commandsPaged.Items.Where(filter).OrderBy(x => x.CreatedOn);

            foreach (var command in ordered)
            {
                // The filter is applied again to this fresh copy. For example, with a threshold of
                // 3, a command whose ErrorCount rose from 2 to 3 since the list was read is
                // skipped.
                var refreshedCommand = await _queryDispatcher.FetchByIdAsync<RestCommandModel>(command.Identifier);

                if (filter(refreshedCommand))
                {
                    var result = await _commandDispatcher.DispatchAsync(command);

                    // With ExceptionMustBlock set, the first failed dispatch ends the loop, so
                    // later commands are not sent ahead of it; without it, processing continues.
                    if (!result.Success && c.ExceptionMustBlock)
                        break;
                }
            }
        }
    }
}
