/*
 * Transport booking record keyed by a string id. It carries two Odata-named strings, App-prefixed
 * values, booking and container details, up to five packing depots, the weighbridge, and string
 * coordinates for each place. Numbers and flags are not nullable here, so a missing value reads as
 * zero or false, while the terminal booking window is nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Common.Data;

namespace Contracts.Models.NorneFen.TransportBookings
{
    public class GetModel : IdentityModel<string>
    {   
        public string OdataContext { get; set; }
        public string OdataEtag { get; set; }
        /// <summary>
        /// Non-nullable decimal, so 0 cannot be told apart from no value.
        /// </summary>
        public decimal AppCargoWeight { get; set; }
        public string AppContainerNo { get; set; }
        /// <summary>
        /// The driver ETA is a string, not a date type.
        /// </summary>
        public string AppDriverETA { get; set; }
        public string AppDriverResponse { get; set; }
        public string AppLocation { get; set; }
        public string AppLocationAddress { get; set; }
        public string AppSealNo { get; set; }
        /// <summary>
        /// Plain bool, so false also stands for unset.
        /// </summary>
        public bool AppIncludesTare { get; set; }
        /// <summary>
        /// Plain int; JobStepUpdatedEvent holds BookingLineNo as int?.
        /// </summary>
        public int BookingLineNo { get; set; }
        public string BookingReference { get; set; }
        public string ClientRef { get; set; }
        public string Commodity { get; set; }
        public string ContainerOperator { get; set; }
        public string ContainerSize { get; set; }
        public string ContainerType { get; set; }
        /// <summary>
        /// Date-like fields here are strings: DateInstructionSent, Dates, LastCommentDateTime and
        /// TrackingStatusDateTime.
        /// </summary>
        public string DateInstructionSent { get; set; }
        public string Dates { get; set; }
        public string DriverNumber { get; set; }
        /// <summary>
        /// Plain int, which is nullable in JobStepUpdatedEvent.
        /// </summary>
        public int DualLoadPoint { get; set; }
        public string EmptyDepot { get; set; }
        public string Exporter { get; set; }
        /// <summary>
        /// Plain bool, so false and unset look the same.
        /// </summary>
        public bool Genset { get; set; }
        public string LastComment { get; set; }
        public string LastCommentDateTime { get; set; }
        public string LoadNumber { get; set; }
        public string LoadingPointType { get; set; }
        /// <summary>
        /// The first packing depot has no number suffix, and the others run from 2 to 5.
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
        /// <summary>
        /// Plain bool; JobStepUpdatedEvent holds it as bool?.
        /// </summary>
        public bool Weighbridge { get; set; }
        public string WeighbridgeName { get; set; }
        /// <summary>
        /// Decimal and non-nullable, like AppCargoWeight.
        /// </summary>
        public decimal AppVGM { get; set; }
        public string AppTemptaleNo { get; set; }
        /// <summary>
        /// Coordinates are strings, with a latitude and longitude pair for each place.
        /// </summary>
        public string EmptyDepotLat { get; set; }
        public string EmptyDepotLong { get; set; }
        /// <summary>
        /// The first depot's coordinates use the PackingDepot1 prefix, though its name property is
        /// unnumbered.
        /// </summary>
        public string PackingDepot1Lat { get; set; }
        public string PackingDepot1Long { get; set; }
        public string PackingDepot2Lat { get; set; }
        public string PackingDepot2Long { get; set; }
        public string PackingDepot3Lat { get; set; }
        public string PackingDepot3Long { get; set; }
        public string PackingDepot4Lat { get; set; }
        public string PackingDepot4Long { get; set; }
        public string PackingDepot5Lat { get; set; }
        public string PackingDepot5Long { get; set; }
        public string WeighBridgeLat { get; set; }
        public string WeighBridgeLong { get; set; }
        /// <summary>
        /// Radius is a string, not a number.
        /// </summary>
        public string Radius { get; set; }
        /// <summary>
        /// Only the terminal booking window is nullable among the value-type properties here.
        /// </summary>
        public DateTimeOffset? TerminalBookingStart { get; set; }
        public DateTimeOffset? TerminalBookingEnd { get; set; }
    }   
}
