/*
 * Returns the stored SyncStatus whose Type equals the query type's full name. If none exists, it
 * returns a new unsaved status with LastSync null.
 */
using Common.Queries;
using System;
using Common.Data;
using System.Threading.Tasks;
using Common.Contracts.Sync;
using System.Linq;

namespace Common.Handlers.Sync
{
    public class SyncStatusQueryHandler : IQueryHandlerAsync<SyncStatusQuery, SyncStatus>
    {
        private readonly IRepository<SyncStatus> _syncStatusRepository;

        public SyncStatusQueryHandler(IRepository<SyncStatus> syncStatusRepository)
        {
            _syncStatusRepository = syncStatusRepository;
        }


        public async Task<SyncStatus> HandleAsync(SyncStatusQuery query)
        {
            var retVal = (await _syncStatusRepository.GetListAsync(x => x.Type == query.Type.FullName)).FirstOrDefault();
            if (retVal == null)
            {
                // The status is not stored here, so SyncCommandHandler sees no LastSync and never
                // skips this type on interval.
                retVal = new SyncStatus { LastSync = null, Type = query.Type.FullName };
            }
            return retVal;
        }
    }
}
