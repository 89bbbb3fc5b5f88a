using Xamarin.Essentials;

namespace Common.Services
{
    /// <summary>
    /// The installed app's version and build, as the device reports them.
    /// </summary>
    public class VersionInfo : IVersionInfo
    {
        public string VersionNumber => AppInfo.VersionString;

        public string BuildNumber => AppInfo.BuildString;
    }

    /// <summary>
    /// A page's notifications; pages only hold it.
    /// </summary>
    public class NotificationService
    {
    }
}
