/*
 * Records a job status change on the cached job before handing the command to the REST base
 * handler. When the command has an Id and a cached job matches it, the job's status,
 * notification-read flag and last-updated time are overwritten and saved back. In every case the
 * command then goes to the base class, whose response is returned.
 */
using Common.Events;
using Common.Handlers.Commands;
using Common.Queries;
using Common.Services;
using Common.Contracts.Commands;
using Common.Contracts.Connectivity;
using Common;
using System;
using Contracts.Models.Mobile;
using Contracts.Commands;
using System.Threading.Tasks;
using Common.Commands;

namespace Mobile.Handlers.Jobs
{
    public class JobSaveCommandHandler : RestCommandHandler<JobSaveCommand>
    {
        private readonly IRepository<JobModel> _repository;
        public JobSaveCommandHandler(IRepository<JobModel> repository, IRestService restService, IRepository<RestCommandModel> restCommandRepository, IEventDispatcher eventDispatcher, IRestApi[] restApis) 
            : base(restService, restCommandRepository, eventDispatcher, restApis)
        {
            _repository = repository;
        }

        public async override Task<ICommandResponse> ExecuteAsync(JobSaveCommand command)
        {
            if (!string.IsNullOrWhiteSpace(command.Id))
            {
                // A job that is not cached has no local copy to update; the command is still sent.
                var model = await _repository.GetByIdentifierAsync(command.Id);

                if (model != null)
                {
                    model.Status = command.JobStatus;
                    // Stamped with UTC now on the device, not taken from the command.
                    model.LastUpdated = DateTimeOffset.UtcNow;
                    model.NotificationRead = command.NotificationRead;
                    await _repository.AddAsync(model);//cache it locally for offline.
                }
            }
            return await base.ExecuteAsync(command);
        }
    }
}
