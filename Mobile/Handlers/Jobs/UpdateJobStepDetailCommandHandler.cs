/*
 * Reacts to a saved job step by applying it to the cached job named by the event's JobId, saving
 * the job, and raising a JobSavedEvent that carries the updated job. When no cached job has that
 * id, nothing is saved and no event is raised.
 */
using Common;
using Common.Events;
using Contracts.Events.Mobile;
using Contracts.Models.Mobile;
using System;
using System.Threading.Tasks;

namespace Mobile.Handlers.Jobs
{
    public class UpdateJobStepDetailCommandHandler : IEventHandlerAsync<JobStepSavedEvent>
    {
        private readonly IRepository<JobModel> _repository;
        private readonly IEventDispatcher _eventDispatcher;
        public UpdateJobStepDetailCommandHandler(IRepository<JobModel> repository, IEventDispatcher eventDispatcher)
        {
            _repository = repository;
            _eventDispatcher = eventDispatcher;
        }

        public async Task HandleAsync(JobStepSavedEvent raisedEvent)
        {
            var job = await _repository.GetByIdAsync(raisedEvent.JobId);

            if (job != null)
            {
                job.UpdateJobStep(raisedEvent.Step);
                await _repository.AddAsync(job);

                await _eventDispatcher.RaiseEventAsync(new JobSavedEvent() { Job = job });
            }
        }
    }
}
