/*
 * Deletes a stored REST command by Id. ValidateAsync rejects the request when the Id is unknown or
 * the command is already dispatched.
 */
using Common.Commands;
using Common.Contracts.Commands;
using Common.Validation;
using Common.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.Handlers.Commands
{
    public class RestCommandDeleteHandler : ICommandAndValidationHandlerAsync<RestCommandDeleteCommand>
    {
        private readonly IRepository<RestCommandModel> _repository;

        public RestCommandDeleteHandler(IRepository<RestCommandModel> repository)
        {
            _repository = repository;
        }


        public async Task ExecuteAsync(RestCommandDeleteCommand command)
        {
            // No checks happen here. The not-found and dispatched cases are rejected only by
            // ValidateAsync.
            var entity = await _repository.GetByIdentifierAsync(command.Id);
            await _repository.RemoveAsync(entity);
        }

        /// <summary>
        /// Returns an empty list when deletion may go ahead. At most one message is added, and a
        /// missing entity is reported before dispatch state is checked.
        /// </summary>
        public async Task<IEnumerable<IValidationResult>> ValidateAsync(RestCommandDeleteCommand argument)
        {
            List<IValidationResult> validation = new List<IValidationResult>();
            var snapshot = await _repository.GetByIdentifierAsync(argument.Id);
            if (snapshot == null)
            {
                validation.Add(new ValidationResult("Command not found"));
            }
            else if (snapshot.IsDispatched)
            {
                validation.Add(new ValidationResult("Command is already dispatched"));
            }
            return validation;
        }
    }
}
