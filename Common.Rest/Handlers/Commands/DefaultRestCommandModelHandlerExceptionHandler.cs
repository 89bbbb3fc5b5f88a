/*
 * Records a failed REST command's error text and decides whether the failure counts toward its
 * ErrorCount. Each exception returned by GetAllExceptions is checked against a table of exception
 * types. A matching predicate that returns true marks the failure as transient, and then the count
 * is left alone.
 */
using Common.Contracts.Commands;
using Common.Runtime.ExceptionServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Common.Handlers.Commands
{
    public class DefaultRestCommandModelHandlerExceptionHandler : IRestCommandModelHandlerExceptionHandler
    {
        /// <summary>
        /// Predicates return true for failures that should not be counted. A WebException returns
        /// false only for a ProtocolError whose response is an HttpWebResponse with status 500 or
        /// 400. Example: a 404 protocol error returns true, and a 400 returns false. The other four
        /// types always return true.
        /// </summary>
        private Dictionary<Type, Func<Exception, bool>> ExceptionTypeHandlers = new Dictionary<Type, Func<Exception, bool>>{
            { typeof(WebException), x => { var y = x as WebException; if (y.Status == WebExceptionStatus.ProtocolError) { var response = y.Response as HttpWebResponse; if (response != null) return (!new HttpStatusCode[] { HttpStatusCode.InternalServerError, HttpStatusCode.BadRequest }.Contains(response.StatusCode));  }  return true;  } },
            { typeof(HttpRequestException), x => { return true; } },
            { typeof(SocketException), x => { return true; } },
            { typeof(TaskCanceledException), x => { return true; } },
            { typeof(OperationCanceledException), x => { return true; } }
        };


        public void HandleException(RestCommandModel command, Exception ex)
        {
            var exceptions = ex.GetAllExceptions();

            var exTypes = exceptions.Select(t => new { type = t.GetType(), exception = t });

            // A key is first matched by exact type. Its predicate is then applied to the
            // exceptions of that type in the chain.
            var exTypeIsMatch = ExceptionTypeHandlers.Keys.Intersect(exTypes.Select(et => et.type)).Any(exType => exTypes.Any(et => et.type == exType && ExceptionTypeHandlers[exType](et.exception)));

            // Error is overwritten on every call, counted or not. Example: a SocketException
            // leaves ErrorCount unchanged, while a WebException with a 500 response raises it by
            // one.
            command.Error = ex.ToFriendlyString(Environment.NewLine);
            if (!exTypeIsMatch)
            {
                command.ErrorCount = command.ErrorCount + 1;
            }
        }
    }
}
