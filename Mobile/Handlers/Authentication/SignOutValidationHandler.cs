/*
 * Blocks sign-out while the device lacks internet access or while queued REST commands have not
 * been sent. It returns one message per failed check, and an empty list lets sign-out proceed.
 */
using Common.Collections;
using Common.Commands;
using Common.Contracts;
using Common.Contracts.Accounts;
using Common.Contracts.Commands;
using Common.Data;
using Common.Queries;
using Common.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Mobile.Handlers.Authentication
{
    public class SignOutValidationHandler : IValidatorAsync<SignOutCommand>
    {
        IQueryDispatcher _queryDispatcher;
        public SignOutValidationHandler(IQueryDispatcher queryDispatcher)
        {
            _queryDispatcher = queryDispatcher;
        }
        public async Task<IEnumerable<IValidationResult>> ValidateAsync(SignOutCommand argument)
        {
            var validationResults = new List<IValidationResult>();

            var commands = await _queryDispatcher.DispatchAsync<RestCommandQuery, Paged<RestCommandModel>>(new RestCommandQuery
            {
                Dispatched = false
            });

            // Both checks run independently, so an offline device with unsent work gets both
            // messages.
            if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                validationResults.Add(new ValidationResult("You cannot sign out while you are offline"));
            }
            // Pending commands count only when they have no recorded errors (ErrorCount null or
            // 0); commands that have already failed do not block sign-out.
            if(commands.Where(x=>x.ErrorCount == null || x.ErrorCount == 0).Any())
            {
                validationResults.Add(new ValidationResult("You still have unsynchronized work, you will lose this information."));
            }

            return validationResults;
        }
    }
}
