/*
 * Event describing an updated job: its deleted state, status, conflicts and current step, plus
 * booking details and string coordinates for the empty depot, the packing depots and the
 * weighbridge. Every property declared here is nullable or a string, so a missing value can be
 * told apart from a real false or zero. Most booking fields share names with the transport-booking
 * GetModel, where the numbers and flags are not nullable.
 */
using System;
using Common.Data;
using Contracts.Enumerations;

namespace Contracts.Events
{
    public class JobStepUpdatedEvent : IdentityModel<string>
    {
        /// <summary>
        /// Null leaves the deleted state unstated rather than meaning false.
        /// </summary>
        public bool? Deleted { get; set; }
        /// <summary>
        /// Null means no status is carried; otherwise it holds one of the JobStatus values.
        /// </summary>
        public JobStatus? Status { get; set; }
        public bool? HasConflicts { get; set; }
        public string CurrentStepId { get; set; }
        
        /// <summary>
        /// Nullable int, where GetModel's BookingLineNo is a plain int.
        /// </summary>
        public int? BookingLineNo { get; set; }
        public string BookingReference { get; set; }
        public string ClientRef { get; set; }
        public string Commodity { get; set; }
        public string ContainerOperator { get; set; }
        public string ContainerSize { get; set; }
        public string ContainerType { get; set; }
        /// <summary>
        /// Date-like values here are strings, not parsed date types, unlike LastUpdated and the
        /// terminal booking window.
        /// </summary>
        public string DateInstructionSent { get; set; }
        public string Dates { get; set; }
        public string DriverNumber { get; set; }
        /// <summary>
        /// Nullable int; GetModel holds DualLoadPoint as a plain int.
        /// </summary>
        public int? DualLoadPoint { get; set; }
        public string EmptyDepot { get; set; }
        public string Exporter { get; set; }
        public bool? Genset { get; set; }
        public string LastComment { get; set; }
        public string LastCommentDateTime { get; set; }
        public string LoadNumber { get; set; }
        public string LoadingPointType { get; set; }
        /// <summary>
        /// Packing depots one to five: the first has no number suffix, and the rest are numbered 2
        /// to 5.
        /// </summary>
        public string PackingDepot { get; set; }
        public string PackingDepot2 { get; set; }
        public string PackingDepot3 { get; set; }
        public string PackingDepot4 { get; set; }
        public string PackingDepot5 { get; set; }
        public string PortofDischarge { get; set; }
        public string PortofLoading { get; set; }
        public string SourceDocumentRef { get; set; }
        public string TaskRequest { get; set; }
        public string TemperatureCode { get; set; }
        public string TemperatureSetting { get; set; }
        public string TerminalDescription { get; set; }
        public string TrackingStatus { get; set; }
        public string TrackingStatusDateTime { get; set; }
        public string VentSettings { get; set; }
        public string VesselName { get; set; }
        public string VoyageNumber { get; set; }
        public bool? Weighbridge { get; set; }
        public string WeighbridgeName { get; set; }
        public DateTimeOffset? LastUpdated { get; set; }
        /// <summary>
        /// Coordinates are kept as strings, one latitude and one longitude property per place.
        /// </summary>
        public string EmptyDepotLat { get; set; }
        public string EmptyDepotLong { get; set; }
        /// <summary>
        /// The first depot's coordinates use the numbered prefix PackingDepot1 even though its name
        /// property is unnumbered.
        /// </summary>
        public string PackingDepot1Lat { get; set; }
        public string PackingDepot1Long { get; set; }
        public string PackingDepot2Lat { get; set; }
        public string PackingDepot2Long { get; set; }
        public string PackingDepotLong { get; set; }
        public string PackingDepot3Lat { get; set; }
        public string PackingDepot3Long { get; set; }
        public string PackingDepot4Lat { get; set; }
        public string PackingDepot4Long { get; set; }
        public string PackingDepot5Lat { get; set; }
        public string PackingDepot5Long { get; set; }
        public string WeighBridgeLat { get; set; }
        public string WeighBridgeLong { get; set; }
        /// <summary>
        /// Radius is a string, like the coordinates, not a number.
        /// </summary>
        public string Radius { get; set; }
        /// <summary>
        /// Terminal booking window; either end may be null.
        /// </summary>
        public DateTimeOffset? TerminalBookingStart { get; set; }
        public DateTimeOffset? TerminalBookingEnd { get; set; }
    }
}
