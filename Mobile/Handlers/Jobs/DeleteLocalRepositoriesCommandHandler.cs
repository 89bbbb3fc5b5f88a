/*
 * Empties four local repositories in a fixed order (jobs, queued REST commands, sync status,
 * failed REST commands), then dispatches a DeleteSyncDataCommand. Each step is awaited, so an
 * exception from one store stops the remaining stores and the dispatch.
 */
using Common;
using Common.Commands;
using Common.Contracts.Commands;
using Common.Contracts.Sync;
using Contracts.Commands;
using Contracts.Models.Mobile;
using Plugin.NetStandardStorage.Abstractions.Interfaces;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Mobile.Handlers.Jobs
{
    public class DeleteLocalRepositoriesCommandHandler : ICommandHandlerAsync<DeleteLocalRepositoriesCommand>
    {
        private IFileSystem _fileSystem;
        private ICommandDispatcher _commandDispatcher;
        public DeleteLocalRepositoriesCommandHandler(IFileSystem fileSystem, ICommandDispatcher commandDispatcher)
        {
            _fileSystem = fileSystem;
            _commandDispatcher = commandDispatcher;
        }

        public async Task ExecuteAsync(DeleteLocalRepositoriesCommand command)
        {
            await DeleteForType(typeof(JobModel));
            await DeleteForType(typeof(RestCommandModel));
            await DeleteForType(typeof(SyncStatus));
            await DeleteForType(typeof(RestCommandFailureModel));
            await _commandDispatcher.DispatchAsync(new DeleteSyncDataCommand());
        }

        private async Task DeleteForType(Type type)
        {
            // The closed IRepository<T> type is built at run time and resolved through the service
            // locator, so each listed type needs a registered repository.
            var repository = DependencyResolver.GetService(typeof(IRepository<>).MakeGenericType(type));

            // RemoveAsync is found by name and called with one null argument. GetMethod throws if
            // there is more than one public RemoveAsync overload, and the returned object is cast
            // to Task so the removal is awaited.
            await(Task)repository.GetType().GetMethod("RemoveAsync").Invoke(repository, new object[] { null });
        }
    }
}
