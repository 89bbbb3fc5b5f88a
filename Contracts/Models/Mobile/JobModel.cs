/*
 * Extends the job list row with full job details and an ordered list of steps, each kept as a JSON
 * string. GetJobSteps turns each string into its concrete step type and caches the result, stamped
 * with the LastUpdated value at that moment. SetJobSteps and UpdateJobStep rewrite the strings and
 * clear the cache, so the next read rebuilds it.
 */
using Contracts.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Contracts.Models.Mobile
{
    public class JobModel : JobListModel
    {
        /// <summary>
        /// Deserialized steps paired with the LastUpdated value they were built under; null means
        /// the steps have not been built yet or were invalidated.
        /// </summary>
        private Tuple<DateTimeOffset, IEnumerable<IJobStepDetail>> _Steps;

        public string ExternalId { get; set; }

        public IEnumerable<IJobStepDetail> GetJobSteps(Action<Exception> onException = null)
        {
            // A cache stamped earlier than the current LastUpdated is stale; an equal stamp keeps
            // it.
            if (_Steps != null && _Steps.Item1 < this.LastUpdated)
                _Steps = null;

            if (_Steps != null)
                return _Steps.Item2;

            var steps = new List<IJobStepDetail>();
            var exceptions = new List<Exception>();

            foreach (var step in this.Steps)
            {
                try {
                    // Each string is parsed twice: first as the list model, to learn ResolvedType,
                    // then as that concrete type.
                    var baseStep = JsonConvert.DeserializeObject<JobStepDetailListModel>(step);
                    steps.Add((IJobStepDetail)JsonConvert.DeserializeObject(step, baseStep.ResolvedType));
                }
                catch (Exception ex)
                {
                    // A step that fails to parse is left out, and the remaining steps are still
                    // returned.
                    exceptions.Add(ex);
                }
            }

            // When a callback is given it is always invoked, even with no failures, in which case
            // the AggregateException has no inner exceptions. Reads served from the cache skip it.
            if (onException != null)
                onException(new AggregateException(exceptions));

            _Steps = new Tuple<DateTimeOffset, IEnumerable<IJobStepDetail>>(this.LastUpdated, steps);
            return _Steps.Item2;
        }

        public void SetJobSteps(params IJobStepDetail[] values)
        {
            this.Steps = values.Select(x => JsonConvert.SerializeObject(x)).ToList();
            _Steps = null;
        }

        public void UpdateJobStep(IJobStepDetail jobStepDetail)
        {
            var steps = new List<string>();

            // Copies the list by position and replaces only the entry whose index equals
            // jobStepDetail.Order. For example, Order 2 in four steps replaces the third string.
            // An Order outside 0 to count-1 leaves all steps as they were.
            for (var i = 0; i < this.Steps.Count(); i++)
            {
                if (i == jobStepDetail.Order)
                    steps.Add(JsonConvert.SerializeObject(jobStepDetail));
                else
                    steps.Add(this.Steps.ElementAt(i));
            }

            this.Steps = steps;
            _Steps = null;
            // UpdateJobStep advances LastUpdated, but SetJobSteps does not.
            this.LastUpdated = DateTimeOffset.UtcNow;
        }

        public IEnumerable<string> Steps { get; private set; } = new List<string>();

        /// <summary>
        /// Hides JobListModel.EmptyDepot, so code that holds this object as a JobListModel reads
        /// and writes a separate value.
        /// </summary>
        public string EmptyDepot { get; set; }
        public string TerminalDescription { get; set; }
        public string ContainerType { get; set; }
        public bool Genset { get; set; }
        public string SolasMethod { get; set; }

        public DateTimeOffset? TerminalBookingStart { get; set; }

        public DateTimeOffset? TerminalBookingEnd { get; set; }

        public string Exporter { get; set; }
        public string ClientRef { get; set; }
        public string ContainerOperator { get; set; }
        public string VesselName { get; set; }
        public string VoyageNumber { get; set; }
        public string PortOfLoading { get; set; }
        public string PortOfDischarge { get; set; }
        public string ContainerSize { get; set; }
        public string Commodity { get; set; }

        public string TemperatureCode { get; set; }
        public string TemperatureSetting { get; set; }
        public string VentSettings { get; set; }
    }
}
