/*
 * Deletes locally synced data, either for a single type or for every repository type in the
 * schedules of the offline-capable APIs. For each type it resolves IRepository<T> at run time and
 * invokes its RemoveAsync by reflection. It then raises two SyncTypeDeleted events and removes the
 * SyncStatus records whose Type equals the type's full name.
 */
namespace Common.Handlers.Sync
{
    using Common.Commands;
    using Contracts.Connectivity;
    using Contracts.Sync;
    using Events;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class DeleteSyncDataCommandHandler : ICommandHandlerAsync<DeleteSyncDataCommand>
    {
        private readonly IEnumerable<IRestApi> _restApis;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly IRepository<SyncStatus> _syncStatusRepository;

        public DeleteSyncDataCommandHandler(
            IEnumerable<IRestApi> restApis,
            IEventDispatcher eventDispatcher,
            IRepository<SyncStatus> syncStatusRepository)
        {
            _restApis = restApis;
            _eventDispatcher = eventDispatcher;
            _syncStatusRepository = syncStatusRepository;
        }

        private async Task DeleteForType(Type type)
        {
            // The element type is known only at run time, so the repository interface is closed
            // over it and resolved from DependencyResolver.
            var repoType = typeof(IRepository<>).MakeGenericType(type);
            var repository = DependencyResolver.GetService(repoType, null);

            // RemoveAsync is found by name and invoked with a single null argument; the returned
            // Task is awaited, so removal finishes before the events are raised.
            await(repository.GetType().GetMethod("RemoveAsync").Invoke(repository, new object[] { null }) as Task);

            await _eventDispatcher.RaiseEventAsync(new SyncTypeDeleted(repoType, new object[0]));
            await _eventDispatcher.RaiseEventAsync(SyncTypeDeleted.ForType(repoType, new object[0]));

            // All status rows are loaded and filtered in memory by full type name, so every
            // SyncStatus entry for this type is removed after its data.
            var syncStatuses = (await _syncStatusRepository.GetListAsync())
                .AsQueryable()
                .Where(x => x.Type == type.FullName)
                .ToArray();
            
            await _syncStatusRepository.RemoveAsync(syncStatuses);
        }

        public async Task ExecuteAsync(DeleteSyncDataCommand command)
        {
            // A set Type limits deletion to that type; a null Type walks each offline API's
            // schedules.
            if (command.Type != null)
                await DeleteForType(command.Type);

            else foreach (var api in _restApis)
                if (api.Configuration is IOfflineRestApiConfiguration)
                {
                    var config = api.Configuration as IOfflineRestApiConfiguration;
                    // The schedule factory is called with null, and each schedule's RepositoryType
                    // is deleted in turn, so a type listed by two APIs is processed twice.
                    var schedules = await config.OfflineScheduleFactory(null);

                    foreach (var schedule in schedules)
                        await DeleteForType(schedule.RepositoryType);
                }
        }
    }
}
