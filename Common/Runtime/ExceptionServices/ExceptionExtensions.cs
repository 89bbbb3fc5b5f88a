/*
 * Helpers for exceptions: rethrowing with the existing stack trace kept, and walking the
 * InnerException chain outermost first to list the exceptions or join their messages. Only
 * InnerException is followed, so an AggregateException contributes just its first inner exception.
 * A null exception gives an empty list or an empty string.
 */
using System;
 using System.Collections.Generic;
 using System.Runtime.ExceptionServices;
 namespace Common.Runtime.ExceptionServices
{
    public static class ExceptionExtensions
    {        
        /// <summary>
        /// throws any given exception while maintaining the existing stack trace
        /// </summary>
        /// <param name="ex"></param>
        public static void Throw(this Exception ex)
        {
            ExceptionDispatchInfo.Capture(ex).Throw();
        }

        public static System.Collections.Generic.IEnumerable<Exception> GetAllExceptions(this Exception ex)
        {
            var exceptions = new List<Exception>();
            var innerException = ex;

            while (innerException != null)
            {
                exceptions.Add(innerException);
                innerException = innerException.InnerException;
            }
            return exceptions;
        }

        public static string ToFriendlyString(this System.Exception ex, string separator, bool includeStackTrace = false)
        {
            var error = new List<string>();
            var innerEx = ex;

            while (innerEx != null)
            {
                error.Add(innerEx.Message);
                if (includeStackTrace) error.Add(innerEx.StackTrace);

                innerEx = innerEx.InnerException;
            }
            // For outer "A" with inner "B" and separator " | ", this gives "A | B"; with stack
            // traces, each message is followed by its trace.
            return string.Join(separator, error.ToArray());
        }
    }
}
