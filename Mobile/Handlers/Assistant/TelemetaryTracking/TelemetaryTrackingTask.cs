/*
 * Sends location telemetry for the in-progress job: the position now, the previous fix and the
 * speed between them. It runs every 15 minutes, shortened to 5 while driving, and also after a
 * completed step or a job save is dispatched.
 */
using Common.Background;
using Common.Commands;
using Common.Queries;
using Contracts.Commands;
using Contracts.Interfaces;
using Microsoft.Extensions.Logging;
using Mobile.Handlers.Assistant.StepAutomation;
using System;
using System.Threading.Tasks;

namespace Mobile.Handlers.Assistant.TelemetaryTracking
{
    public class TelemetaryTrackingTask : AssistantTask<AssistantContext>
    {
        ILogger _logger;
        ICommandDispatcher _commandDispatcher;
        TimeSpan _period = TimeSpan.FromMinutes(15);

        public TelemetaryTrackingTask(IQueryDispatcher queryDispatcher,
            ILogger<TelemetaryTrackingTask> logger,
            ICommandDispatcher commandDispatcher) : base(queryDispatcher)
        {
            _logger = logger;
            _commandDispatcher = commandDispatcher;
        }

        public override TimeSpan? Period => _period;
        
        /// <summary>
        /// Only completed-step commands and job saves trigger a run; anything else falls through to
        /// the base, which returns false.
        /// </summary>
        public override bool ShouldTriggerOnCommand(object command)
        {
            if (command is IJobStepDetail jobStep)
                return jobStep.Completed;
            else if (command is JobSaveCommand)
                return true;

            return base.ShouldTriggerOnCommand(command);
        }

        protected override AssistantContext CreateContext(AssistantContext context)
        {
            return context;
        }

        protected override async Task RunAsync(AssistantContext context)
        {
            if (context.Job == null)
                return;

            if (context.CurrentPosition == null)
                return;

            // Driving means above 5 km/h between the last two fixes, and the chosen value is what
            // Period reports from now on.
            if (context.Driving)
                _period = TimeSpan.FromMinutes(5);
            else
                _period = TimeSpan.FromMinutes(15);

            _logger.LogInformation($"Current location: {context.CurrentPosition}");

            // The nested initializer adds entries to the dictionary the Telemetary property
            // already returns. Anonymous members take their names from the expressions: Now,
            // Latitude and Longitude for the current fix, and Item1, Latitude and Longitude for
            // the previous one. The previous fix is null on this task's first run.
            await _commandDispatcher.DispatchAsync(new TrackTelemetaryCommand
            {
                JobId = context.Job.Id,
                Telemetary =
                {
                    {
                        "CurrentLocation",
                        new
                        {
                            DateTimeOffset.Now, context.CurrentPosition.Latitude, context.CurrentPosition.Longitude
                        }
                    },
                    {
                        "PreviousLocation",
                        context.PreviousPosition == null ? null : new { context.PreviousPosition.Item1, context.PreviousPosition.Item2.Latitude, context.PreviousPosition.Item2.Longitude }
                    },

                    {
                        "Speed",
                        context.Speed
                    }

                }
            });
        }
    }
}
