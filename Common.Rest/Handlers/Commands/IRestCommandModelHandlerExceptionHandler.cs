/*
 * Contract for reacting to an exception raised for a stored command record.
 */
using System;
using Common.Contracts.Commands;

namespace Common.Handlers.Commands
{
    public interface IRestCommandModelHandlerExceptionHandler
    {
        void HandleException(RestCommandModel commandModel, Exception ex);
    }
}
