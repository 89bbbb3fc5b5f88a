/*
 * Base for recurring assistant jobs that run on a timer or when a dispatched command qualifies.
 * Each run finds the job to work on and fetches the current position. It wraps both, with the
 * previous run's time and position, in a context. The subclass can adapt that context through
 * CreateContext before it is passed to RunAsync, and subclasses also supply the period and the
 * work.
 */
using Common.Background;
using Common.Collections;
using Common.Commands;
using Common.Data;
using Common.Events;
using Common.Queries;
using Common.Services;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using Contracts.Queries;
using Mobile.Handlers.Authentication;
using Mobile.Services;
using Mobile.Views;
using Plugin.Iconize;
using Shiny;
using Shiny.Locations;
using Shiny.Notifications;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Mobile.Handlers.Assistant.StepAutomation
{
    public abstract class AssistantTask<TContext> : IRecurringBackgroundTask, IEventHandlerAsync<CommandDispatched> where TContext : AssistantContext
    {
        protected readonly IQueryDispatcher _queryDispatcher;
        public AssistantTask(IQueryDispatcher queryDispatcher)
        {
            _queryDispatcher = queryDispatcher;
        }

        public abstract TimeSpan? Period { get; }
        protected abstract TContext CreateContext(AssistantContext context);
        protected abstract Task RunAsync(TContext context);

        public virtual bool ShouldTriggerOnCommand(object obj) => false;
        public bool RunOnForeground => true;

        /// <summary>
        /// Static members of a generic class are kept separately for each closed type, so this and
        /// lastInProgressJobId are not shared between subclasses with different TContext types;
        /// each tracks its own previous fix and job.
        /// </summary>
        internal static Tuple<DateTimeOffset, Position> PreviousLocation { get; set; }
        protected TContext Context { get; set; }

        private static string lastInProgressJobId { get; set; }
        public async Task ExecuteAsync(BackgroundTaskExecutionContext context)
        {
            var jobs = await _queryDispatcher.DispatchAsync<JobListQuery, Paged<JobModel>>(new JobListQuery());

            var inprogressJob = jobs.FirstOrDefault(x => x.Status == Contracts.Enumerations.JobStatus.InProgress);

            if (inprogressJob == null)
            {
                // Falls back to the job seen in progress last time, so a job that has just left
                // InProgress (for example, completed) still gets at most one further run.
                if (lastInProgressJobId != null)
                    inprogressJob = jobs.FirstOrDefault(x => x.Id == lastInProgressJobId);

                if (inprogressJob == null)
                    return;
            }

            lastInProgressJobId = inprogressJob.Id;
            var currentPosition = await _queryDispatcher.DispatchAsync<FetchLocationQuery, Position>(new FetchLocationQuery());

            Context = CreateContext(new AssistantContext(inprogressJob, currentPosition, PreviousLocation));
            // Recorded before RunAsync, and even when the fetched position is null, in which case
            // the next run's Speed is 0.
            PreviousLocation = new Tuple<DateTimeOffset, Position>(Context.At, currentPosition);

            await RunAsync(Context);

            if (inprogressJob.Status != Contracts.Enumerations.JobStatus.InProgress)
                lastInProgressJobId = null;
        }
        public async Task HandleAsync(CommandDispatched raisedEvent)
        {
            // The call is not awaited, so this handler finishes before the run does.
            if (ShouldTriggerOnCommand(raisedEvent.Command))
                ExecuteAsync(new BackgroundTaskExecutionContext());
        }
    }
}
