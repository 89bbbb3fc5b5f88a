/*
 * Sends a REST-backed command either straight to its API or into a stored queue, following the
 * rules worked out by RestCommandRequestCommandHandler. ExecuteAsync picks the first API that can
 * handle the command and checks that it resolves an operation. It then hashes the command and asks
 * the inner handler for a ruleset with fromQueue false. As the rules say, it either stores and
 * announces the command or performs the request. Execute is a blocking wrapper around
 * ExecuteAsync.
 */
using Common.Commands;
using Common.Contracts.Commands;
using Common.Contracts.Connectivity;
using Common.Cryptography;
using Common.Events;
using Common.Queries;
using Common.Services;
using Common.Validation;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Common.Handlers.Commands
{
    public class RestCommandHandler<T> : ICommandHandler<T, ICommandResponse>, ICommandHandlerAsync<T, ICommandResponse>
    {

        private readonly RestCommandRequestCommandHandler _requestHandler;
        protected readonly IRestService _restService;
        protected readonly IRepository<RestCommandModel> _restCommandRepository;
        protected readonly IEnumerable<IRestApi> _restApis;
        protected readonly IEventDispatcher _eventDispatcher;

        public RestCommandHandler(IRestService restService, IRepository<RestCommandModel> restCommandRepository, IEventDispatcher eventDispatcher, IEnumerable<IRestApi> restApis)
        {
            // The inner handler gets the same services and does the ruleset and HTTP work; this
            // class keeps its own references for the queue write and the events.
            _requestHandler = new RestCommandRequestCommandHandler(restService, restCommandRepository, eventDispatcher, restApis);
            _restService = restService;
            _restCommandRepository = restCommandRepository;
            _eventDispatcher = eventDispatcher;
            _restApis = restApis;
        }

        public virtual async Task<ICommandResponse> ExecuteAsync(T command)
        {
            var validationResults = new List<IValidationResult>();
            var api = _restApis.FirstOrDefault(x => x.CanHandle(command));

            if (api == null)
            {
                throw new InvalidOperationException($"No compatible rest api found for {typeof(T).FullName}");
            }

            // The operation is only checked for existence here; the inner PerformRequest resolves
            // it again when sending.
            var operation = await api.ResolveOperationAsync(command);

            if (operation == null)
            {
                throw new InvalidOperationException($"No compatible rest api operation found for {typeof(T).FullName}");
            }

            var hash = command.GetMD5Hash();
            // Throws WebException when the command must be sent but the API is offline. Otherwise,
            // given consistent answers from the API, exactly one of Enqueue and Request is set.
            var rules = await _requestHandler.EstablishRulesetAsync(command, api, hash, false);

            if (rules.Enqueue)
            {
                // CommandType holds the assembly-qualified name, which RestCommandQueryHandler
                // matches by substring when filtering.
                var model = new RestCommandModel()
                {
                    Hash = hash,
                    CommandInstance = command,
                    CommandType = command.GetType().AssemblyQualifiedName
                };

                await _restCommandRepository.AddAsync(model);

                // Two events are raised, one typed with the command and one carrying the stored
                // model; a null dispatcher skips both.
                await (_eventDispatcher?.RaiseEventAsync(new RestCommandEnqueuedEvent<T>()
                {
                    Command = command
                }) ?? Task.CompletedTask);

                await (_eventDispatcher?.RaiseEventAsync(new RestCommandEnqueuedEvent()
                {
                    RestCommand = model
                }) ?? Task.CompletedTask);
            }

            if (rules.Request)
            {
                // The response this call returns is not read here. Exceptions other than a 400
                // reply propagate to the caller.
                await _requestHandler.PerformRequest(command);
            }

            if (!string.IsNullOrWhiteSpace(rules.InvalidReason))
            {
                validationResults.Add(new ValidationResult(rules.InvalidReason));
            }

            return new CommandResponse(validationResults);
        }

        public ICommandResponse Execute(T command)
        {
            // Blocks the calling thread until the async path finishes; GetResult rethrows the
            // original exception rather than an AggregateException.
            return this.ExecuteAsync(command).GetAwaiter().GetResult();
        }
    }
}
