/*
 * Base command for updating one job step, with a unique string identity, the same fields as
 * JobStepDetailListModel and the Offline flag from IOffline; the capture-step commands derive from
 * it.
 */
using System;
using Common.Data;
using Contracts.Enumerations.Mobile;
using Contracts.Interfaces;
using Contracts.Models.Mobile;

namespace Contracts.Commands
{
    public class UpdateJobStepDetailCommand : UniqueIdentityModel<string>, IUpdateJobStepDetailCommand, IOffline
    {
        public int Order { get; set; }

        public string Title { get; set; }
        public bool Completed { get; set; }
        public JobStepType Type { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }
        public bool Deleted { get; set; }
        public string DeviceGpsLocation { get; set; }
        public DateTimeOffset LastUpdated { get; set; }
        public bool Offline { get; set; }
        public DateTime? CompletedDate { get; set; }
        public JobListModel Job { get; set; }
        /// <summary>
        /// Holds a System.Type reference, separate from the JobStepType enum kept in Type.
        /// </summary>
        public Type ResolvedType { get; set; }
    }
}
