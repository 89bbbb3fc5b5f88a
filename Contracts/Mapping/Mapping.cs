/*
 * Defines a static table of name maps, each pairing an ERP payload field name with a model
 * property name, plus delegate fields that pass a given map to the translator extension methods to
 * convert payloads to models and back. The command delegates come in Get, Post and Patch variants,
 * each with its own map, so the same record exposes different fields depending on the operation. A
 * list helper finds the "value" array in a serialized response, slices it out and maps each
 * element with the Get map. Transport bookings have a two-way delegate pair, and job step details
 * have a one-way delegate that reads only the type discriminator.
 */
using Common.ContractTranslator;
using Contracts.Models.NorneFen.NavApiCommands;
using Contracts.Models.Mobile;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using TransportBookingGetModel = Contracts.Models.NorneFen.TransportBookings.GetModel;

namespace Contracts.Mapping
{
    /// <summary>
    /// Maps between ERP field names (keys) and model property names (values) for dynamic payloads.
    /// </summary>
    public static class Mapping
    {
        #region Dynamic Models

        #region NorneFenNavApiCommands

        /// <summary>
        /// A single-entry map that pairs the "Value" payload field with a property of the same
        /// name.
        /// </summary>
        private static IDictionary<string, string> Dynamic_NorneFenNavApiCommandResponseModelMap = new Dictionary<string, string>
            {
                {"Value","Value" }
            };

        #region Get
        /// <summary>
        /// Get carries Processed and the etag as well as the Post fields, so a read model keeps
        /// concurrency state.
        /// </summary>
        private static IDictionary<string, string> Dynamic_NorneFenNavApiCommandsGetModelMap = new Dictionary<string, string>
            {
                {"API_Category","ApiCategory" },
                {"API_Table_Name","ApiTableName" },
                {"Command","Command" },
                {"External_API_Method","ExternalApiMethod" },
                {"External_API_URL","ExternalApiUrl" },
                {"Id","Id" },
                {"PK_1_Field_Value","PkFieldValue_1" },
                {"PK_2_Field_Value","PkFieldValue_2" },
                {"PK_3_Field_Value","PkFieldValue_3" },
                {"PK_4_Field_Value","PkFieldValue_4" },
                {"PK_5_Field_Value","PkFieldValue_5" },
                {"Processed","Processed" },
                {"@odata.etag","OdataEtag" }
            };

        /// <summary>
        /// Reads a payload into a GetModel using the Get map. The reverse delegate below uses the
        /// same dictionary, so both directions use the same field names.
        /// </summary>
        public static Func<object, GetModel> Dynamic_NorneFenNavApiCommandsGetModel = x => x.Dynamic_T<GetModel>(Dynamic_NorneFenNavApiCommandsGetModelMap);

        /// <summary>
        /// Turns a GetModel back into a payload using the Get map. Processed and the etag therefore
        /// go out along with the command fields.
        /// </summary>
        public static Func<GetModel, object> NorneFenNavApiCommandsGetModel_Dynamic = x => x.T_Dynamic<GetModel>(Dynamic_NorneFenNavApiCommandsGetModelMap);
        #endregion

        #region Post
        /// <summary>
        /// Holds the same command and key fields as the Get map but leaves out Processed and the
        /// etag. A created record therefore carries no processed state or version.
        /// </summary>
        private static IDictionary<string, string> Dynamic_NorneFenNavApiCommandsPostModelMap = new Dictionary<string, string>
            {
                {"API_Category","ApiCategory" },
                {"API_Table_Name","ApiTableName" },
                {"Command","Command" },
                {"External_API_Method","ExternalApiMethod" },
                {"External_API_URL","ExternalApiUrl" },
                {"Id","Id" },
                {"PK_1_Field_Value","PkFieldValue_1" },
                {"PK_2_Field_Value","PkFieldValue_2" },
                {"PK_3_Field_Value","PkFieldValue_3" },
                {"PK_4_Field_Value","PkFieldValue_4" },
                {"PK_5_Field_Value","PkFieldValue_5" }
            };
        /// <summary>
        /// Unlike the transport booking and job step delegates, these command delegates are public
        /// static fields without readonly, so any caller can reassign them.
        /// </summary>
        public static Func<object, PostModel> Dynamic_NorneFenNavApiCommandsPostModel = x => x.Dynamic_T<PostModel>(Dynamic_NorneFenNavApiCommandsPostModelMap);

        /// <summary>
        /// Writes a PostModel out using only the Post map's fields.
        /// </summary>
        public static Func<PostModel, object> NorneFenNavApiCommandsPostModel_Dynamic = x => x.T_Dynamic<PostModel>(Dynamic_NorneFenNavApiCommandsPostModelMap);
        #endregion

        #region Patch
        /// <summary>
        /// Patch maps only Id, Processed and the etag, so an update sends just the processed flag
        /// under its version.
        /// </summary>
        private static IDictionary<string, string> Dynamic_NorneFenNavApiCommandsPatchModelMap = new Dictionary<string, string>
            {
                {"Id","Id" },
                {"Processed","Processed" },
                {"@odata.etag","OdataEtag" }
            };

        /// <summary>
        /// Reads only Id, Processed and the etag into a PatchModel. Any other payload fields are
        /// not named in the map.
        /// </summary>
        public static Func<object, PatchModel> Dynamic_NorneFenNavApiCommandsPatchModel = x => x.Dynamic_T<PatchModel>(Dynamic_NorneFenNavApiCommandsPatchModelMap);

        /// <summary>
        /// Writes a PatchModel out through the three-entry Patch map.
        /// </summary>
        public static Func<PatchModel, object> NorneFenNavApiCommandsPatchModel_Dynamic = x => x.T_Dynamic<PatchModel>(Dynamic_NorneFenNavApiCommandsPatchModelMap);
        #endregion

        /// <summary>
        /// Pulls the "value" array out of a list response. Any failure, or no "value" key, gives an
        /// empty sequence rather than an exception.
        /// </summary>
        public static Func<object, IEnumerable<GetModel>> Dynamic_IEnumerable_GetModel = x =>
        {
            // Any exception from serializing, slicing, parsing or mapping is caught below, and the
            // caller gets an empty sequence instead.
            try
            {
                // A null input serializes as "{}", which has no "value" key and so yields an empty
                // result.
                var str = Newtonsoft.Json.JsonConvert.SerializeObject(x ?? new object());
                // Newtonsoft serializes without whitespace by default, so the key appears in the
                // compact form "value": with no space before the colon. The search is
                // case-sensitive and matches the first occurrence in the text.
                var index = str.IndexOf("\"value\":");
                // For example, the text {"@odata.context":"x","value":[{"Id":1}]} contains the
                // key, so index points at the opening quote of "value".
                if (index > -1)
                {
                    // Skips the 8 characters of "value": to start at the array.
                    index += 8;
                    // In the example above, this substring is [{"Id":1}]}, which still ends with
                    // the outer object's closing brace.
                    var valueJson = str.Substring(index);
                    // Drops the final character, the closing brace of the outer object. This
                    // assumes "value" is the last property; otherwise the slice is not valid JSON
                    // and the catch returns empty.
                    var value = Newtonsoft.Json.JsonConvert.DeserializeObject(valueJson.Substring(0, valueJson.Length - 1));
                    // Deserializing without a target type yields a Newtonsoft token, here the
                    // array [{"Id":1}]. Each element is then mapped with the Get map, so list
                    // items carry Processed and the etag just like single reads.
                    return value.Dynamic_IEnumerable<GetModel>(Dynamic_NorneFenNavApiCommandsGetModelMap);

                }
            }
            catch (Exception)
            {
            }

            // This line is reached when the serialized text has no "value": key or when any step
            // above throws.
            return Enumerable.Empty<GetModel>();
        };

        #endregion

        #region TransportBookings

        /// <summary>
        /// Most keys are ERP names mapped to PascalCase; the lower-camel keys at the end come from
        /// a differently cased source.
        /// </summary>
        static readonly IDictionary<string,string> Dynamic_NorneFenTransportBookingsGetModelMap = new Dictionary<string,string> 
        {
            {"@odata.context", "OdataContext" },
            {"@odata.etag", "OdataEtag" },
            {"Id", "Id" },
            {"Booking_Reference","BookingReference" },
            {"Booking_Line_No","BookingLineNo" },
            {"Load_Number","LoadNumber" },
            {"SourceDocumentRef","Source_Document_Ref" },
            {"Empty_Depot","EmptyDepot" },
            {"Packing_Depot","PackingDepot" },
            {"Temperature_Setting","TemperatureSetting" },
            {"Temperature_Code","TemperatureCode" },
            {"Genset","Genset" },
            {"Terminal_Description","TerminalDescription" },
            {"Task_Request","TaskRequest" },
            {"Driver_Number","DriverNumber" },
            {"Container_Type","ContainerType" },
            {"Packing_Depot_2","PackingDepot2" },
            {"Packing_Depot_3","PackingDepot3" },
            {"Packing_Depot_4","PackingDepot4" },
            {"Packing_Depot_5","PackingDepot5" },
            {"Weighbridge","Weighbridge" },
            {"Weighbridge_Name","WeighbridgeName" },
            {"Exporter","Exporter" },
            {"Client_Ref","ClientRef" },
            {"Container_Operator","ContainerOperator" },
            {"Vessel_Name","VesselName" },
            {"Port_of_Loading","PortofLoading" },
            {"Port_of_Discharge","PortofDischarge" },
            {"Voyage_Number","VoyageNumber" },
            {"Container_Size","ContainerSize" },
            {"Commodity","Commodity" },
            {"Vent_Settings","VentSettings" },
            {"Dates","Dates" },
            {"Loading_Point_Type","LoadingPointType" },
            {"Dual_Load_Point","DualLoadPoint" },
            {"Date_Instruction_Sent","DateInstructionSent" },
            {"Last_Comment","LastComment" },
            {"Tracking_Status","TrackingStatus" },
            {"App_Container_No","AppContainerNo" },
            {"App_Seal_No","AppSealNo" },
            {"App_Cargo_Weight","AppCargoWeight" },
            {"App_Location","AppLocation" },
            {"App_Driver_Response","AppDriverResponse" },
            {"App_Location_Address","AppLocationAddress" },
            {"Last_Comment_DateTime","LastCommentDateTime" },
            {"Tracking_Status_DateTime","TrackingStatusDateTime" },
            {"App_Driver_ETA","AppDriverETA" },
            {"Source_Document_Ref","SourceDocumentRef" },
            {"App_VGM","AppVGM" },
            {"App_Includes_Tare","AppIncludesTare" },
            {"apptemptaleNo","AppTemptaleNo" },
            {"packingDepot1Lat","PackingDepot1Lat" },
            {"packingDepot1Long","PackingDepot1Long" },
            {"packingDepot2Lat","PackingDepot2Lat" },
            {"packingDepot2Long","PackingDepot2Long" },
            {"packingDepot3Lat","PackingDepot3Lat" },
            {"packingDepot3Long","PackingDepot3Long" },
            {"packingDepot4Lat","PackingDepot4Lat" },
            {"packingDepot4Long","PackingDepot4Long" },
            {"packingDepot5Lat","PackingDepot5Lat" },
            {"packingDepot5Long","PackingDepot5Long" },
            {"emptyDepotLat","EmptyDepotLat" },
            {"emptyDepotLong","EmptyDepotLong" },
            {"weighBridgeLat","WeighBridgeLat" },
            {"weighBridgeLong","WeighBridgeLong" },
            {"radius","Radius" },
            {"terminalBookingStart","TerminalBookingStart" },
            {"terminalBookingEnd","TerminalBookingEnd" }
        };

        /// <summary>
        /// The using alias names the transport booking GetModel, which keeps it apart from the
        /// GetModel imported from the NavApiCommands namespace. The delegate reads a payload into
        /// that model through the booking map.
        /// </summary>
        public readonly static Func<object,TransportBookingGetModel> Dynamic_NorneFenTransportBookingsGetModel = 
            d => d.Dynamic_T<TransportBookingGetModel>(Dynamic_NorneFenTransportBookingsGetModelMap);
        /// <summary>
        /// The type argument of T_Dynamic is inferred from the parameter. This means the booking
        /// model is written out with the same map it is read with.
        /// </summary>
        public readonly static Func<TransportBookingGetModel, object> NorneFenTransportBookingsGetModel_Dynamic = 
            d => d.T_Dynamic(Dynamic_NorneFenTransportBookingsGetModelMap);

        #endregion

        #region System

        #region JobStepDetailListModel

        /// <summary>
        /// Only Type and Id are read, which is enough to pick the concrete step type before full
        /// deserialization.
        /// </summary>
        static readonly IDictionary<string,string> Dynamic_JobStepDetailListModelMap = new Dictionary<string,string> 
        {
            {"Type", "Type" },
            { "Id","Id"}
        };

        /// <summary>
        /// Only the payload-to-model direction exists for step details. No delegate maps a
        /// JobStepDetailListModel back to a payload.
        /// </summary>
        public readonly static Func<object, JobStepDetailListModel> Dynamic_JobStepDetailListModel =
            d => d.Dynamic_T<JobStepDetailListModel>(Dynamic_JobStepDetailListModelMap);

        #endregion
        #endregion

        #endregion
    }
}
