// Stand-in for the Serilog App Center sink: WriteTo.AppCenter() hands each event to the App Center log at its level.
using Microsoft.AppCenter;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class AppCenterSinkExtensions
    {
        public static LoggerConfiguration AppCenter(this LoggerSinkConfiguration sinkConfiguration)
        {
            return sinkConfiguration.Sink(new AppCenterSink());
        }
    }

    /// <summary>
    /// Verbose and Debug go to Debug, Information to Info, Warning to Warn, Error and Fatal to
    /// Error.
    /// </summary>
    public class AppCenterSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage();
            switch (logEvent.Level)
            {
                case LogEventLevel.Verbose:
                case LogEventLevel.Debug:
                    AppCenterLog.Debug(AppCenterLog.LogTag, message, logEvent.Exception);
                    break;
                case LogEventLevel.Information:
                    AppCenterLog.Info(AppCenterLog.LogTag, message, logEvent.Exception);
                    break;
                case LogEventLevel.Warning:
                    AppCenterLog.Warn(AppCenterLog.LogTag, message, logEvent.Exception);
                    break;
                default:
                    AppCenterLog.Error(AppCenterLog.LogTag, message, logEvent.Exception);
                    break;
            }
        }
    }
}
