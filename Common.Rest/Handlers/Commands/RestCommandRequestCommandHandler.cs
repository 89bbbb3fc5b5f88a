/*
 * Decides how a REST command is handled and performs the HTTP call. EstablishRulesetAsync turns
 * the API's offline configuration and current connectivity into a RuleSet that tells the caller to
 * queue the command, send it, or fail with WebException. PerformRequest sends the command through
 * IRestService and copies any response back onto it. It turns 400 replies into validation results
 * and rethrows other errors. ExecuteAsync handles a queued entry: it rebuilds the command,
 * requires the API to be online and then sends it, while RestCommandHandler uses the first two
 * methods for direct calls.
 */
using Common.Collections;
using Common.Commands;
using Common.Contracts.Commands;
using Common.Contracts.Connectivity;
using Common.Cryptography;
using Common.Events;
using Common.Handlers.Sync;
using Common.Services;
using Common.Validation;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Common.Handlers.Commands
{
    public class RestCommandRequestCommandHandler : ICommandHandlerAsync<RestCommandRequestCommand, ICommandResponse>
    {
        protected readonly IRestService _restService;
        protected readonly IRepository<RestCommandModel> _restCommandRepository;
        protected readonly IEnumerable<IRestApi> _restApis;
        protected readonly IEventDispatcher _eventDispatcher;

        public RestCommandRequestCommandHandler(IRestService restService, IRepository<RestCommandModel> restCommandRepository, IEventDispatcher eventDispatcher, IEnumerable<IRestApi> restApis)
        {
            _restService = restService;
            _restCommandRepository = restCommandRepository;
            _eventDispatcher = eventDispatcher;
            _restApis = restApis;
        }

        /// <summary>
        /// Enqueue and Request are read by RestCommandHandler; a non-blank InvalidReason becomes a
        /// validation result there.
        /// </summary>
        public class RuleSet
        {
            public bool Enqueue { get; set; }
            public bool Request { get; set; }
            public string InvalidReason { get; set; }
        }

        /// <summary>
        /// With OfflineFirst, a command the API does not require online for comes back as Enqueue
        /// only, even when online. One that requires online comes back as Request only if the API
        /// is online, and throws WebException if not. TryOnline swaps the roles using
        /// RequireOfflineFor. Without an IOfflineRestApiConfiguration the command is a plain
        /// request. With fromQueue true the behaviour is ignored: online gives Request only,
        /// offline throws.
        /// </summary>
        public async Task<RuleSet> EstablishRulesetAsync(object command, IRestApi api, string commandHash, bool fromQueue)
        {
            var undispatchedMatches = (await _restCommandRepository.GetListAsync()).Where(x => x.Hash == commandHash && !x.IsDispatched).ToList();

            var existing = (await _restCommandRepository.GetListAsync()).FirstOrDefault(x => x.Hash == commandHash && !x.IsDispatched);
            var undispatched = undispatchedMatches.Any();

            var isOnline = api.IsOnline;
            var waitingForSync = RestCommandSyncTimer.Enabled;
            // These two start from the current connectivity, are overwritten by the branches
            // below, and become Enqueue and Request in the result.
            var hasBeenOffline = !api.IsOnline;
            var hasHadConnection = api.IsOnline;
            var enqueue = false;
            var request = true;
            var invalidReason = default(string);

            if (api.Configuration is IOfflineRestApiConfiguration behaviourProvider)
            {
                if (behaviourProvider.Behaviour == OfflineRestApiBehaviour.OfflineFirst)
                {
                    // OfflineFirst queues by default and only sends commands the API marks as
                    // needing a connection.
                    enqueue = !api.RequireOnlineFor(command);
                    request = api.RequireOnlineFor(command);
                }

                if (behaviourProvider.Behaviour == OfflineRestApiBehaviour.TryOnline)
                {
                    // TryOnline sends by default and only queues commands the API marks as needing
                    // offline handling.
                    request = !api.RequireOfflineFor(command);
                    enqueue = api.RequireOfflineFor(command);
                }
            }

            if (fromQueue)
            {
                if (isOnline)
                {
                    hasHadConnection = true;
                    hasBeenOffline = false;
                }
                else
                {
                    hasHadConnection = false;
                    hasBeenOffline = false;
                    // A queued command is never queued again here; being offline is reported as a
                    // connection failure.
                    throw new WebException($"Unable to connect to the remote server : {api.Name}", WebExceptionStatus.ConnectFailure);
                }
            }
            else
            {
                if (request)
                {
                    if (isOnline)
                    {
                        hasBeenOffline = false;
                        hasHadConnection = true;
                    }
                    else
                    {
                        // A direct command that must be sent fails at once when offline instead of
                        // being queued.
                        throw new WebException($"Unable to connect to the remote server : {api.Name}", WebExceptionStatus.ConnectFailure);
                    }
                }

                if (enqueue)
                {
                    // In both branches the command is queued and not sent, whatever the connection
                    // state.
                    if (isOnline)
                    {
                        hasBeenOffline = true;
                        hasHadConnection = false;
                    }
                    else
                    {
                        hasBeenOffline = true;
                        hasHadConnection = false;
                    }
                }
            }

            return new RuleSet()
            {
                Enqueue = hasBeenOffline,
                Request = hasHadConnection,
                InvalidReason = invalidReason
            };
        }

        public async Task<ICommandResponse> PerformRequest(object command)
        {
            var validationResults = new List<IValidationResult>();
            var api = _restApis.FirstOrDefault(x => x.CanHandle(command));
            // The first API whose CanHandle accepts the command supplies the HTTP method and path.
            var operation = await api.ResolveOperationAsync(command);

            if (operation == null)
            {
                throw new InvalidOperationException($"No compatible rest api operation found for {command.GetType()}");
            }

            try
            {
                var response = await _restService.RequestAsync<object>(operation.Method, operation.Path, command);

                if (response != null)
                {
                    // Any non-null reply is passed to the command's CopyValuesFrom, so the
                    // caller's own instance receives it.
                    command.CopyValuesFrom(response);
                }
            }
            catch (Exception ex)
            {
                // With a null dispatcher no event is raised.
                await (_eventDispatcher?.RaiseEventAsync(new RestCommandHandlerExceptionEvent()
                {
                    RestApi = api,
                    Exception = ex
                }) ?? Task.CompletedTask);

                // Only a RestServiceException with status 400 becomes validation results; every
                // other exception is rethrown after the event.
                if (ex is RestServiceException serviceException)
                {
                    if (serviceException.StatusCode != HttpStatusCode.BadRequest)
                    {
                        // We only want validation exceptions.
                        // Reguardless of what is configured, all other errors should
                        // bubble up to the calling exception handlers.
                        throw;
                    }

                    // Otherwise, the code is BadRequest,
                    // we are dealing with validation issues.
                    var template = new { Message = "", ModelState = new Dictionary<string, string[]>() };
                    // First tries a body shaped like { Message, ModelState }; for example
                    // ModelState {"Name": ["Required"]} becomes one result with key Name and
                    // message Required.
                    var anon = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(serviceException.Content, template);

                    if (anon.ModelState.AnyAndNotNull())
                    {
                        validationResults.AddRange(anon.ModelState.SelectMany(x => x.Value.Select(y => new ValidationResult(x.Key, y))));
                    }
                    else
                    {
                        // Otherwise the body is read as a flat map of field to messages, so
                        // {"Email": ["Invalid", "Taken"]} gives two results for Email.
                        var differentFormat = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string[]>>(serviceException.Content);
                        validationResults.AddRange(differentFormat.SelectMany(x => x.Value.Select(y => new ValidationResult(x.Key, y))));
                    }

                }
                else
                {
                    throw;
                }
            }

            // Validation problems are returned, not thrown; an empty list means the request went
            // through.
            return new CommandResponse(validationResults);
        }

        public async Task<ICommandResponse> ExecuteAsync(RestCommandRequestCommand command)
        {

            // The command is rebuilt from the stored model, and the API and operation checks match
            // those in RestCommandHandler.
            var cmd = command.Model.GetCommandInstance();

            var api = _restApis.FirstOrDefault(x => x.CanHandle(cmd));

            if (api == null)
            {
                throw new InvalidOperationException($"No compatible rest api found for {cmd.GetType().FullName}");
            }

            var operation = await api.ResolveOperationAsync(cmd);

            if (operation == null)
            {
                throw new InvalidOperationException($"No compatible rest api operation found for {cmd.GetType().FullName}");
            }

            // With fromQueue true an offline API makes the ruleset throw WebException, so this
            // path either sends the command or fails.
            var rules = await EstablishRulesetAsync(cmd, api, command.GetMD5Hash(), true);

            if (rules.Request)
            {
                return await PerformRequest(cmd);
            }
            else
            {
                throw new WebException($"Unable to connect to the remote server : {api.Name}", WebExceptionStatus.ConnectFailure);
            }
        }
    }
}
