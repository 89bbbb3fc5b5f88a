/*
 * Classifies an exception by running the shared RestCommandModelHandler exception handler on a
 * throwaway model. The exception counts as a connectivity problem when the handler leaves
 * ErrorCount at zero or unset.
 */
using System;
using Common.Contracts.Commands;
using Common.Handlers.Commands;

namespace Common.Handlers.Commands
{
    public static class RestServicesExceptionExtensions
    {
        public static bool IsConnectivityProblem(this Exception ex)
        {
            var model = new RestCommandModel();
            RestCommandModelHandler.ExceptionHandler.HandleException(model, ex);

            return model.ErrorCount == 0 || !model.ErrorCount.HasValue;
        }
    }
}
