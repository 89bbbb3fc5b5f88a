/*
 * Hands a weight-capture step model straight to the injected IJobStepDetail handler and returns
 * its response, letting the concrete model reach the shared step update and REST path.
 */
using Common.Commands;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using System.Threading.Tasks;

namespace Mobile.Handlers.Jobs
{
    public class WeightCaptureJobStepDetailModelCommandHandler : ICommandHandlerAsync<WeightCaptureJobStepDetailModel, ICommandResponse>
    {
        private ICommandHandlerAsync<IJobStepDetail, ICommandResponse> _commandHandler;
        public WeightCaptureJobStepDetailModelCommandHandler(ICommandHandlerAsync<IJobStepDetail, ICommandResponse> commandHandler)
        {
            _commandHandler = commandHandler;
        }
        public Task<ICommandResponse> ExecuteAsync(WeightCaptureJobStepDetailModel command)
        {
            return _commandHandler.ExecuteAsync(command);
        }
    }
}
