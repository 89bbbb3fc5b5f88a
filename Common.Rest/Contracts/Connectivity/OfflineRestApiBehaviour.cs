namespace Common.Contracts.Connectivity
{
    /// <summary>
    /// Chooses whether an API starts out assumed reachable; the default value is OnlineFirst.
    /// </summary>
    public enum OfflineRestApiBehaviour
    {
        OnlineFirst = 0,
        OfflineFirst = 1,
        /// <summary>
        /// Sends every command at once, except RequireOffline types, which are queued.
        /// </summary>
        TryOnline = 2,
        /// <summary>
        /// Queues every command, except RequireOnline types, which are sent at once: the
        /// OfflineFirst behaviour under another name.
        /// </summary>
        QueueRequests = OfflineFirst
    }
}
