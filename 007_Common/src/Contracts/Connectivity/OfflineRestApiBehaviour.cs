namespace Common.Contracts.Connectivity
{
    /// <summary>
    /// Chooses whether an API starts out assumed reachable; the default value is OnlineFirst.
    /// </summary>
    public enum OfflineRestApiBehaviour
    {
        OnlineFirst = 0,
        OfflineFirst = 1
    }
}
