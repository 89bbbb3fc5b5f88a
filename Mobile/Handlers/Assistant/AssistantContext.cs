/*
 * Captures one snapshot of an in-progress job for the assistant tasks. The snapshot holds the job,
 * its next and last finished steps, the device position now and at the previous run, and a speed
 * derived from the two fixes. AssistantTask builds one per run and passes it to RunAsync. The next
 * run feeds this run's time and position back in as PreviousPosition.
 */
using Common.Data;
using Common.Queries;
using Common.Services;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using Contracts.Queries;
using Mobile.Handlers.Authentication;
using Mobile.Services;
using Shiny.Locations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Mobile.Handlers.Assistant
{
    public class AssistantContext
    {
        /// <summary>
        /// The destination is the first step not yet completed, in order; the source is the last
        /// completed one.
        /// </summary>
        public AssistantContext(JobModel job, Position currentPosition, Tuple<DateTimeOffset, Position> previousPosition)
        {
            // A fresh id per snapshot lets StepAutomationAssistantTask tell whether a notification
            // request comes from its latest run.
            Id = Guid.NewGuid().ToString();
            At = DateTimeOffset.Now;
            Job = job;
            CurrentPosition = currentPosition;
            PreviousPosition = previousPosition;
            State = new Dictionary<string, string>();

            var steps = job.GetJobSteps().OrderBy(x => x.Order).ToList();
            // When every step is completed, or there are none, FirstOrDefault yields null and
            // FromJobStep passes it through, so DestinationStep is null; SourceStep is likewise
            // null until a step is done.
            DestinationStep = AssistantJobStep.FromJobStep(steps.FirstOrDefault(x => !x.Completed));
            SourceStep = AssistantJobStep.FromJobStep(steps.LastOrDefault(x => x.Completed));
        }

        public string Id { get; }
        public DateTimeOffset At { get; set; }

        public JobModel Job { get; set; }
        public AssistantJobStep SourceStep { get; set; }
        public AssistantJobStep DestinationStep { get; set; }
        public Position CurrentPosition { get; set; }
        public Tuple<DateTimeOffset, Position> PreviousPosition { get; set; }

        public Dictionary<string, string> State { get; set; }

        /// <summary>
        /// Kilometres per hour between the previous and current fix, or 0 when either is missing.
        /// Example: 2 km covered since a fix taken 6 minutes (0.1 h) earlier gives 20 km/h, which
        /// counts as Driving.
        /// </summary>
        public double Speed
        {
            get
            {
                if (PreviousPosition == null || CurrentPosition == null)
                    return 0;

                var distance = CurrentPosition.GetDistanceTo(PreviousPosition.Item2);

                var time = At.Subtract(PreviousPosition.Item1);

                return distance.TotalKilometers / time.TotalHours;
            }
        }

        public bool Moving => Speed > 0.3;
        public bool Driving => Speed > 5;
    }
}
