/*
 * Event payload holding an IRestApi and the Exception paired with it.
 */
using Common.Contracts.Connectivity;
using System;

namespace Common.Contracts.Commands
{
    public class RestQueryHandlerExceptionEvent
    {
        public IRestApi RestApi { get; set; }

        public Exception Exception { get; set; }
    }
}
