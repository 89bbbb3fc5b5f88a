using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Contracts.Sync;

namespace Common.Contracts.Connectivity
{
    /// <summary>
    /// Configuration for APIs that may run offline and queue work for later synchronisation.
    /// </summary>
    public interface IOfflineRestApiConfiguration
    {
        /// <summary>
        /// Gets the <see cref="Common.Contracts.Connectivity.OfflineRestApiBehaviour"/> of this instance.
        /// </summary>
        OfflineRestApiBehaviour Behaviour { get; }

        /// <summary>
        /// Gets a list of <see cref="System.Type"/> that always must be operated offline on this instance.
        /// </summary>
        List<Type> RequireOfflineTypes { get; }

        /// <summary>
        /// Gets a list of <see cref="System.Type"/> that always must be operated online on this instance.
        /// </summary>
        List<Type> RequireOnlineTypes { get; }

        /// <summary>
        /// Gets a factory delegate that creates instances of <see cref="RestApiOfflineSchedule"/>, 
        /// which are used to determine when to synchronize calls between the client and the API, when offline.
        /// </summary>
        Func<SyncCommand, Task<RestApiOfflineSchedule[]>> OfflineScheduleFactory { get; }
    }

    /// <summary>
    /// Starts with empty type lists and a schedule factory that always returns no schedules.
    /// </summary>
    public class OfflineRestApiConfiguration : RestApiConfiguration, IOfflineRestApiConfiguration
    {
        public OfflineRestApiBehaviour Behaviour { get; set; }

        public List<Type> RequireOfflineTypes { get; } = new List<Type>();

        public List<Type> RequireOnlineTypes { get; } = new List<Type>();

        public Func<SyncCommand, Task<RestApiOfflineSchedule[]>> OfflineScheduleFactory { get; } = (c) => Task.FromResult(new List<RestApiOfflineSchedule>().ToArray());
    }
}
