/*
 * Stores paging progress for a type in SyncStatus, creating the record if needed.
 * SyncCommandHandler reads this later to resume within ten minutes.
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
    public class SyncTypeProgressEventHandler : IEventHandlerAsync<SyncTypeProgress>
    {
        private readonly IRepository<SyncStatus> _syncStatusRepository;

        public SyncTypeProgressEventHandler(IRepository<SyncStatus> syncStatusRepository)
        {
            _syncStatusRepository = syncStatusRepository;
        }

        public async Task HandleAsync(SyncTypeProgress raisedEvent)
        {
            var syncData = (await _syncStatusRepository.GetListAsync(x => x.Type == raisedEvent.Type.FullName)).FirstOrDefault();
            if (syncData == null)
            {
                syncData = new SyncStatus { Type = raisedEvent.Type.FullName };
            }
            syncData.Page = raisedEvent.Page;
            syncData.Saved = raisedEvent.Saved;

            // LastPage is cleared only when both Saved and Page are at most 0. Example: Saved 0
            // with Page 0 gives null, so the next sync does not resume. Saved 150 with Page 2
            // stamps the current time.
            if (syncData.Saved <= 0 && syncData.Page <= 0)
            {
                syncData.LastPage = null;
            }
            else
            {
                syncData.LastPage = DateTimeOffset.Now;
            }

            await _syncStatusRepository.AddAsync(syncData);
        }
    }
}
