// Stand-in for Microsoft.AppCenter (AppCenterLog): the SDK's log, written to standard error.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenterLog
    {
        public const string LogTag = "AppCenter";

        public static void Debug(string tag, string message, Exception exception = null)
        {
            Write("Debug", tag, message, exception);
        }

        public static void Info(string tag, string message, Exception exception = null)
        {
            Write("Info", tag, message, exception);
        }

        public static void Warn(string tag, string message, Exception exception = null)
        {
            Write("Warn", tag, message, exception);
        }

        public static void Error(string tag, string message, Exception exception = null)
        {
            Write("Error", tag, message, exception);
        }

        /// <summary>
        /// One line per entry, then the exception if there is one.
        /// </summary>
        private static void Write(string level, string tag, string message, Exception exception)
        {
            var line = $"[{level}] {tag}: {message}";
            if (exception != null)
            {
                line += Environment.NewLine + exception;
            }
            Console.Error.WriteLine(line);
        }
    }
}
