// Stand-in for Microsoft.AppCenter.Analytics: the Analytics service named when App Center starts.
namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Passed to AppCenter.Start to start analytics.
    /// </summary>
    public static class Analytics
    {
    }
}
