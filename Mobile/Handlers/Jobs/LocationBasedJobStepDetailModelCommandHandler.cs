/*
 * Forwards a location-based step detail as-is to the injected IJobStepDetail handler and hands
 * back its response, so this concrete type shares the common step handling.
 */
using Common.Commands;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using System.Threading.Tasks;

namespace Mobile.Handlers.Jobs
{
    public class LocationBasedJobStepDetailModelCommandHandler : ICommandHandlerAsync<LocationBasedJobStepDetail, ICommandResponse>
    {
        private ICommandHandlerAsync<IJobStepDetail, ICommandResponse> _commandHandler;
        public LocationBasedJobStepDetailModelCommandHandler(ICommandHandlerAsync<IJobStepDetail, ICommandResponse> commandHandler)
        {
            _commandHandler = commandHandler;
        }
        public Task<ICommandResponse> ExecuteAsync(LocationBasedJobStepDetail command)
        {
            return _commandHandler.ExecuteAsync(command);
        }
    }
}
