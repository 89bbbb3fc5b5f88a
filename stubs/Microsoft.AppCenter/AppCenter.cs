// Stand-in for Microsoft.AppCenter: starting the analytics service and naming the user, written to the log.
using System;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Starts the given services (Analytics, Crashes) with the app secret.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            var names = string.Join(", ", (services ?? new Type[0]).Select(x => x.Name));
            AppCenterLog.Info(AppCenterLog.LogTag, $"Started {names}");
        }

        /// <summary>
        /// Names the user the following reports belong to; null clears it.
        /// </summary>
        public static void SetUserId(string userId)
        {
            AppCenterLog.Info(AppCenterLog.LogTag, userId == null ? "User id cleared" : $"User id {userId}");
        }
    }
}
