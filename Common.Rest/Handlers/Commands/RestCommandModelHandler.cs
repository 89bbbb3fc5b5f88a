/*
 * Processes one queued REST command by dispatching a RestCommandRequestCommand that wraps the
 * stored model. It writes the outcome back onto the model, stores it through the repository and
 * raises a processed event. Validation failures leave the model undispatched with their messages
 * joined into Error, while success clears the error state and stamps DispatchedOn. On an exception
 * the static ExceptionHandler updates the model, a failed event is raised and the exception is
 * rethrown, so the model is neither stored nor reported as processed on that path.
 */
using System;
using Common.Commands;
using ICommandHandlerAsync = Common.Commands.ICommandHandlerAsync<Common.Contracts.Commands.RestCommandModel, Common.Commands.ICommandResponse>;
using System.Threading.Tasks;
using ICommandResponse = Common.Commands.ICommandResponse;
using Common.Contracts.Commands;
using IRepository = Common.IRepository<Common.Contracts.Commands.RestCommandModel>;
using Common.Validation;
using System.Collections.Generic;
using System.Linq;
using Common.Events;

namespace Common.Handlers.Commands
{
    public class RestCommandModelHandler : ICommandHandlerAsync
    {
        private ICommandDispatcher _commandDispatcher;
        protected readonly IRepository _restCommandRepository;
        private readonly IEventDispatcher _eventDispatcher;


        /// <summary>
        /// Static and shared by every instance. IsConnectivityProblem also uses it, so replacing it
        /// changes how both classify exceptions.
        /// </summary>
        public static IRestCommandModelHandlerExceptionHandler ExceptionHandler { get; set; } = new DefaultRestCommandModelHandlerExceptionHandler();

        public RestCommandModelHandler(ICommandDispatcher commandDispatcher, IRepository restCommandRepository, IEventDispatcher eventDispatcher)
        {
            _commandDispatcher = commandDispatcher;
            _restCommandRepository = restCommandRepository;
            _eventDispatcher = eventDispatcher;
        }

        public async Task<ICommandResponse> ExecuteAsync(RestCommandModel command)
        {
            var validationResults = new List<IValidationResult>();

            try
            {
                var response = await _commandDispatcher.DispatchAsync(new RestCommandRequestCommand() { Model = command });

                if (response.Validation.Any())
                {
                    // Messages are joined one per line; ErrorCount and DispatchedOn are left as
                    // they were.
                    command.Error = string.Join(Environment.NewLine, response.Validation.Select(x => x.Message).ToArray());
                }
                else
                {
                    command.Error = null;
                    command.ErrorCount = 0;
                    command.DispatchedOn = DateTime.UtcNow;
                }

                validationResults.AddRange(response.Validation);
            }
            catch (Exception ex)
            {
                // A null count becomes 0 so the exception handler never receives a null
                // ErrorCount.
                if (!command.ErrorCount.HasValue)
                {
                    command.ErrorCount = 0;
                }

                ExceptionHandler.HandleException(command, ex);

                await _eventDispatcher.RaiseEventAsync(new RestCommandFailedEvent()
                {
                    RestCommand = command,
                    Exeption = ex
                });

                // throw; keeps the original stack trace, and the repository write and processed
                // event below are skipped.
                throw;
            }

            await _restCommandRepository.AddAsync(command);

            await _eventDispatcher.RaiseEventAsync(new RestCommandProcessedEvent()
            {
                RestCommand = command
            });

            return new CommandResponse(validationResults);
        }
    }
}
