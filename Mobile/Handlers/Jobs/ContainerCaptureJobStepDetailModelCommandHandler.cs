/*
 * Passes a container-capture step model, unchanged, to the handler injected for IJobStepDetail and
 * returns that handler's response. This type accepts the concrete model, and the step logic lives
 * in the shared handler.
 */
using Common.Commands;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using System.Threading.Tasks;

namespace Mobile.Handlers.Jobs
{
    public class ContainerCaptureJobStepDetailModelCommandHandler : ICommandHandlerAsync<ContainerCaptureJobStepDetailModel, ICommandResponse>
    {
        private ICommandHandlerAsync<IJobStepDetail, ICommandResponse> _commandHandler;
        public ContainerCaptureJobStepDetailModelCommandHandler(ICommandHandlerAsync<IJobStepDetail, ICommandResponse> commandHandler)
        {
            _commandHandler = commandHandler;
        }
        public Task<ICommandResponse> ExecuteAsync(ContainerCaptureJobStepDetailModel command)
        {
            return _commandHandler.ExecuteAsync(command);
        }
    }
}
