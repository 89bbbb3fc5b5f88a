/*
 * Stores the result of a finished type sync in SyncStatus. It creates the record if none exists,
 * clears paging state, and sets LastSync.
 */
using Common.Events;
using System;
using Common.Queries;
using Common.Data;
using System.Threading.Tasks;
using Common.Contracts.Sync;
using System.Linq;

namespace Common.Handlers.Sync
{
    public class SyncTypeCompletedEventHandler : IEventHandlerAsync<SyncTypeCompleted>
    {
        private readonly IRepository<SyncStatus> _syncStatusRepository;

        public SyncTypeCompletedEventHandler(IRepository<SyncStatus> syncStatusRepository)
        {
            _syncStatusRepository = syncStatusRepository;
        }

        public async Task HandleAsync(SyncTypeCompleted raisedEvent)
        {
            var syncData = (await _syncStatusRepository.GetListAsync(x => x.Type == raisedEvent.Type.FullName)).FirstOrDefault();
            if (syncData == null)
            {
                syncData = new SyncStatus { Type = raisedEvent.Type.FullName };
            }

            syncData.Page = 0;
            // LastSync is set 10 seconds before the sync started, not when it finished. Example: a
            // sync started at time T records T minus 10 seconds, and later interval checks measure
            // from there.
            syncData.LastSync = raisedEvent.Started.AddSeconds(-10);
            syncData.LastPage = null;
            // Saved is the number of items collected during this run.
            syncData.Saved = raisedEvent.Saved.Count;
            
            await _syncStatusRepository.AddAsync(syncData);
        }
    }
}
