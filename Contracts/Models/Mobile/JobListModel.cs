/*
 * Holds the summary fields of a job as one list row: status, pack date, driver, booking, load
 * number, up to five packing depots, a drop-off location, and flags for read notifications,
 * deletion and conflicts. The identity comes from the base model. PickupLocations is computed from
 * the five depot fields on each read and stores nothing of its own.
 */
using Common.Data;
using System;
using System.Collections.Generic;
using Contracts.Enumerations;

namespace Contracts.Models.Mobile
{
    public class JobListModel : UniqueIdentityModel<string>
    {
        public bool NotificationRead { get; set; }
        public string EmptyDepot { get; set; }
        public string DriverNumber { get; set; }
        public string BookingRef { get; set; }
        public JobStatus Status { get; set; }
        public DateTime PackDate { get; set; }
        public string LoadNumber { get; set; }
        public string PackingDepot { get; set; }
        public string PackingDepot2 { get; set; }
        public string PackingDepot3 { get; set; }
        public string PackingDepot4 { get; set; }
        public string PackingDepot5 { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// Builds a new list on every get. It keeps depot order one to five and skips null, empty
        /// or whitespace-only values, so depots "A", " ", "C" give ["A", "C"]. Editing the returned
        /// list never changes the depot fields.
        /// </summary>
        public List<string> PickupLocations
        {
            get
            {
                var list = new List<string>();

                if (!string.IsNullOrWhiteSpace(this.PackingDepot))
                    list.Add(this.PackingDepot);

                if (!string.IsNullOrWhiteSpace(this.PackingDepot2))
                    list.Add(this.PackingDepot2);

                if (!string.IsNullOrWhiteSpace(this.PackingDepot3))
                    list.Add(this.PackingDepot3);

                if (!string.IsNullOrWhiteSpace(this.PackingDepot4))
                    list.Add(this.PackingDepot4);

                if (!string.IsNullOrWhiteSpace(this.PackingDepot5))
                    list.Add(this.PackingDepot5);

                return list;
            }
        }
        public string JobStepIds { get; set; }
        public string DropOffLocation { get; set; }
        public bool HasConflicts { get; set; }
        /// <summary>
        /// JobModel stamps its cached step list with this value and discards the cache once this
        /// value is later than the stamp.
        /// </summary>
        public DateTimeOffset LastUpdated { get; set; }
        public DateTimeOffset ServerUpdated { get; set; }
    }
}
