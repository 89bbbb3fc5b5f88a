/*
 * Settings for one offline sync schedule: a name, a factory that builds a query from a SyncStatus,
 * a post-processing step yielding an enumerable, the return and repository types, and an optional
 * interval.
 */
using Common.Contracts.Sync;
using System;
using System.Collections.Generic;

namespace Common.Contracts.Connectivity
{
    public class RestApiOfflineSchedule
    {
        public string Name { get; set; }

        public Func<SyncStatus, object> QueryFactory { get; set; }

        public Func<object, System.Collections.IEnumerable> PostProcess { get; set; }

        public Type ReturnType { get; set; }

        public Type RepositoryType { get; set; }

        public TimeSpan? Interval { get; set; }
    }
}
