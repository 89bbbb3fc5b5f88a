/*
 * Carries an IRestApi and an Exception together as a plain event payload.
 */
using System;
using Common.Contracts.Connectivity;

namespace Common.Contracts.Commands
{
    public class RestCommandHandlerExceptionEvent
    {
        public IRestApi RestApi { get; set; }

        public Exception Exception { get; set; }
    }
}
