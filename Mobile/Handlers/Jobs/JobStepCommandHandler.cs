/*
 * Applies a job step update to the cached job that contains that step, saves the job, and only
 * then passes the step to the REST base handler. If the step Id is blank, or no cached job holds a
 * step with that Id, the base is not called and an empty CommandResponse is returned.
 */
using Common.Events;
using Common.Handlers.Commands;
using Common.Services;
using Common.Contracts.Commands;
using Common.Contracts.Connectivity;
using Common;
using Common.Collections;
using Common.Data;
using System;
using Contracts.Models.Mobile;
using System.Threading.Tasks;
using Contracts.Interfaces;
using Common.Commands;
using System.Linq;

namespace Mobile.Handlers.Jobs
{
    public class JobStepCommandHandler : RestCommandHandler<IJobStepDetail>, ICommandHandlerAsync<JobStepDetailModel, ICommandResponse>
    {
        private readonly IRepository<JobModel> _repository;
        public JobStepCommandHandler(IRestService restService, 
            IRepository<RestCommandModel> restCommandRepository, 
            IEventDispatcher eventDispatcher, 
            IRestApi[] restApis,
            IRepository<JobModel> repository) : base(restService, restCommandRepository, eventDispatcher, restApis)
        {
            _repository = repository;
        }

        public Task<ICommandResponse> ExecuteAsync(JobStepDetailModel command)
        {
            // The cast picks the IJobStepDetail overload instead of calling this method again.
            return ExecuteAsync(command as IJobStepDetail);
        }

        public async override Task<ICommandResponse> ExecuteAsync(IJobStepDetail command)
        {
            if(!string.IsNullOrWhiteSpace(command.Id))
            {
                // Loads every job whose steps include this Id and keeps the first. If two jobs
                // share a step Id, the others are left unchanged.
                var job = (await _repository.GetListAsync(x => x.Where(j => j.GetJobSteps().Any(js => js.Id == command.Id)))).FirstOrDefault();

                if(job != null)
                {
                    job.GetJobSteps().GetByModel((IIdentityModel)command);
                    job.UpdateJobStep(command);
                    //cache it locally for offline
                    await _repository.AddAsync(job);

                    return await base.ExecuteAsync(command);
                }
            }

            return new CommandResponse();
        }
    }
}
