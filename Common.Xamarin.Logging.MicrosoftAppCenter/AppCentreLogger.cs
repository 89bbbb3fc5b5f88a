/*
 * Bridges Common.Logging to Microsoft App Center. The caching factory adapter builds one
 * AppCentreLogger per name, and each write goes to the AppCenterLog method that matches its level.
 * Any exception attached to a write is also reported through Crashes.TrackError. Setup.Start hands
 * the app secret and the chosen service types to AppCenter.Start.
 */
using System;
using Common.Logging;
using Common.Logging.Factory;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;

namespace Common.Xamarin.Logging.MicrosoftAppCenter
{
    public class AppCentreLoggerFactoryAdapter : AbstractCachingLoggerFactoryAdapter
    {
        /// <summary>
        /// Every logger made here gets LogLevel.All, so all of its Is...Enabled checks below return
        /// true.
        /// </summary>
        protected override ILog CreateLogger(string name)
        {
            return new AppCentreLogger(name, LogLevel.All);
        }
    }

    public class AppCentreLogger : AbstractLogger
    {
        private string _loggerName;
        private readonly LogLevel _useLogLevel;
        
        public AppCentreLogger(string loggerName, LogLevel useLogLevel)
        {
            _loggerName = loggerName;
            _useLogLevel = useLogLevel;
        }

        protected override void WriteInternal(LogLevel level, object message, Exception exception)
        {
            if (level == LogLevel.Off)
            {
                return;
            }
            // The exception goes to Crashes before the level is matched, so for every level except
            // Off it is tracked as well as logged.
            if (exception != null)
            {
                Crashes.TrackError(exception);
            }
            if (level == LogLevel.Error)
            {
                //https://docs.microsoft.com/en-us/appcenter/sdk/data-collected
                AppCenterLog.Error(AppCenterLog.LogTag, message?.ToString(), exception);
            }                
            // Fatal is written with AppCenterLog.Error, the same as Error.
            if (level == LogLevel.Fatal)
            {
                AppCenterLog.Error(AppCenterLog.LogTag, message?.ToString(), exception);
            }

            if (level == LogLevel.Debug)
            {
                AppCenterLog.Debug(AppCenterLog.LogTag, message?.ToString(), exception);
            }

            if (level == LogLevel.Info)
            {
                AppCenterLog.Info(AppCenterLog.LogTag, message?.ToString(), exception);
            }
            if (level == LogLevel.Warn)
            {
                AppCenterLog.Warn(AppCenterLog.LogTag, message?.ToString(), exception);
            }
            // Trace is written with AppCenterLog.Debug, the same as Debug.
            if (level == LogLevel.Trace)
            {
                AppCenterLog.Debug(AppCenterLog.LogTag, message?.ToString(), exception);
            }
        }
        /// <summary>
        /// These checks compare positions in the LogLevel enum. With _useLogLevel set to Warn,
        /// Trace, Debug and Info report false, while Warn, Error and Fatal report true.
        /// </summary>
        public override bool IsTraceEnabled => _useLogLevel<=LogLevel.Trace;

        public override bool IsDebugEnabled => _useLogLevel <= LogLevel.Debug;

        public override bool IsInfoEnabled => _useLogLevel <= LogLevel.Info;

        public override bool IsWarnEnabled => _useLogLevel <= LogLevel.Warn;

        public override bool IsErrorEnabled => _useLogLevel <= LogLevel.Error;

        public override bool IsFatalEnabled => _useLogLevel <= LogLevel.Fatal;
    }

    public class Setup
    {
        /// <summary>
        /// Passes the secret and the service types to AppCenter.Start unchanged.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            AppCenter.Start(appSecret, services);
        }
    }
}
