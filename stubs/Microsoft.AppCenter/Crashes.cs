// Stand-in for Microsoft.AppCenter.Crashes: reporting handled errors, written to the log.
using System;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>
        /// Reports a handled exception.
        /// </summary>
        public static void TrackError(Exception exception)
        {
            AppCenterLog.Error(AppCenterLog.LogTag, "Handled error", exception);
        }
    }
}
