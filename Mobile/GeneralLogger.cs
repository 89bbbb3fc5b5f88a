/*
 * Turns sync and REST events into log entries and stored failure records. Sync status text and
 * processed-command types are logged at Information, and command and query handler exceptions at
 * Error with their exception attached. A failed REST command instead triggers a current-account
 * query. The account is then stored with the command, the exception and a device snapshot as a
 * RestCommandFailureModel in the injected repository. Every dependency comes in through the
 * constructor.
 */
using Common;
using Common.Contracts.Accounts;
using Common.Contracts.Commands;
using Common.Contracts.Sync;
using Common.Data;
using Common.Events;
using Common.Queries;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Mobile
{
    public class GeneralLogger : 
        IEventHandlerAsync<SyncTypeStatusEvent>,
        IEventHandlerAsync<RestCommandHandlerExceptionEvent>,
        IEventHandlerAsync<RestCommandProcessedEvent>,
        IEventHandlerAsync<RestQueryHandlerExceptionEvent>,
        IEventHandlerAsync<RestCommandFailedEvent>
    {
        ILogger _logger;

        /// <summary>
        /// One record is added here for each RestCommandFailedEvent handled.
        /// </summary>
        IRepository<RestCommandFailureModel> _restCommandFailedRepository;
        IQueryDispatcher _queryDispatcher;

        public GeneralLogger(ILogger<GeneralLogger> logger,
            IRepository<RestCommandFailureModel> restCommandFailedRepository,
            IQueryDispatcher queryDispatcher)
        {
            _logger = logger;
            _restCommandFailedRepository = restCommandFailedRepository;
            _queryDispatcher = queryDispatcher;
        }

        public Task HandleAsync(SyncTypeStatusEvent raisedEvent)
        {
            _logger.Log(LogLevel.Information, raisedEvent.Text);

            return Task.CompletedTask;
        }

        public Task HandleAsync(global::Common.Contracts.Commands.RestCommandHandlerExceptionEvent raisedEvent)
        {
            _logger.Log(LogLevel.Error, raisedEvent.Exception, raisedEvent.Exception.Message);
            return Task.CompletedTask;
        }

        public Task HandleAsync(RestCommandProcessedEvent raisedEvent)
        {
            // Only the command's runtime type is logged, as "RestCommandProcessedEvent : "
            // followed by that type's full name, not the command's contents.
            _logger.Log(LogLevel.Information, $"{nameof(RestCommandProcessedEvent)} : {raisedEvent.RestCommand.GetType().FullName}");
            return Task.CompletedTask;
        }

        public Task HandleAsync(RestQueryHandlerExceptionEvent raisedEvent)
        {
            _logger.Log(LogLevel.Error, raisedEvent.Exception, raisedEvent.Exception.Message);
            return Task.CompletedTask;
        }

        public async Task HandleAsync(RestCommandFailedEvent raisedEvent)
        {
            // The account may be null; the null-conditional reads below then store Username and
            // Properties as null instead of throwing.
            var account = await _queryDispatcher.DispatchAsync<CurrentAccountQuery, Xamarin.Auth.Account>(new CurrentAccountQuery());
            // Device is an anonymous object with user, hardware, battery and connectivity details.
            // Enums are turned into strings, and connection profiles are joined with "|", so WiFi
            // plus Cellular gives "WiFi|Cellular".
            await _restCommandFailedRepository.AddAsync(new RestCommandFailureModel
            {
                Exception = raisedEvent.Exeption,
                RestCommand = raisedEvent.RestCommand,
                Device = new
                {
                    User = new
                    {
                        account?.Username,
                        account?.Properties
                    },
                    Device = new
                    {
                        DeviceInfo.Model,
                        DeviceInfo.Manufacturer,
                        DeviceInfo.Name,
                        DeviceInfo.VersionString,
                        DeviceInfo.Platform,
                        DeviceInfo.Idiom,
                        DeviceInfo.DeviceType,
                        Battery = new
                        {
                            Battery.ChargeLevel,
                            PowerSource = Battery.PowerSource.ToString(),
                            State = Battery.State.ToString()
                        },
                        Connectivity = new
                        {
                            ConnectionProfiles = string.Join("|", Connectivity.ConnectionProfiles.Select(x => x.ToString()).ToArray()),
                            NetworkAccess = Connectivity.NetworkAccess.ToString()
                        }
                    }
                }
            });
        }
    }

    /// <summary>
    /// Holds one failed REST command with the exception it raised and the device snapshot taken
    /// when it failed.
    /// </summary>
    public class RestCommandFailureModel : UniqueIdentityModel<string>
    {
        public RestCommandModel RestCommand { get; set; }
        public Exception Exception { get; set; }
        /// <summary>
        /// Typed as object so it can hold the anonymous snapshot built in GeneralLogger.
        /// </summary>
        public object Device { get; set; }
    }
}
