/*
 * Checks the logger's level gates and that suppressed calls write nothing. Console.Error is
 * redirected to a StringWriter for the try block and restored in finally. The assertions therefore
 * rest only on what the logger wrote to standard error in that window.
 */
using System;
using System.IO;
using Common.Logging;
using Common.Xamarin.Logging.MicrosoftAppCenter;
using Xunit;

namespace Tests.Logging
{
    /// <summary>
    /// AppCentreLogger enables the levels at or above its minimum, and a logger at Off writes
    /// nothing, not even the exception.
    /// </summary>
    public class AppCentreLoggerTests
    {
        [Fact]
        public void LevelsFollowTheMinimumAndOffWritesNothing()
        {
            var warn = new AppCentreLogger("test", LogLevel.Warn);
            var off = new AppCentreLogger("test", LogLevel.Off);

            Assert.False(warn.IsTraceEnabled);
            Assert.False(warn.IsDebugEnabled);
            Assert.False(warn.IsInfoEnabled);
            Assert.True(warn.IsWarnEnabled);
            Assert.True(warn.IsErrorEnabled);
            Assert.True(warn.IsFatalEnabled);
            // Off ranks above Fatal, so even the highest level is disabled.
            Assert.False(off.IsFatalEnabled);

            var written = new StringWriter();
            var saved = Console.Error;
            Console.SetError(written);
            try
            {
                // Both the message and the exception text contain "dropped". If either leaked into
                // the output, the DoesNotContain check would fail.
                off.Fatal("dropped-message", new InvalidOperationException("dropped-exception"));
                warn.Info("dropped-info");
                warn.Error("kept-error");
            }
            finally
            {
                Console.SetError(saved);
            }

            Assert.DoesNotContain("dropped", written.ToString());
            Assert.Contains("kept-error", written.ToString());
        }
    }
}
