/*
 * Adds an Offline flag, through IOffline, to the generic fetch-by-id query.
 */
using Common.Queries;

namespace Contracts.Queries
{
    public class FetchByIdOfflineQueryFor<T> : FetchByIdQueryFor<T>, IOffline
    {
        public bool Offline { get; set; }
    }
}
