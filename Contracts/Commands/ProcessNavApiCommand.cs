/*
 * Command with a string identity describing one external API call: category, command text, table
 * name, URL, method, up to five primary-key values and an entity tag, plus processed and deleted
 * flags.
 */
using Common.Data;
using Contracts.Models.NorneFen.TransportBookings;

namespace Contracts.Commands
{
    public class ProcessNavApiCommand : IdentityModel<string>
    {
        public string ExternalId { get; set; }
        public string ApiCategory { get; set; }
        public string Command { get; set; }
        public string ApiTableName { get; set; }
        public string ExternalApiUrl { get; set; }
        public string ExternalApiMethod { get; set; }
        public string PkFieldValue_1 { get; set; }
        public string PkFieldValue_2 { get; set; }
        public string PkFieldValue_3 { get; set; }
        public string PkFieldValue_4 { get; set; }
        public string PkFieldValue_5 { get; set; }
        public string OdataEtag { get; set; }
        public bool Processed { get; set; }
        public bool Deleted { get; set; }
        public string ResultAtExternalApiUrlJSON { get; set; }
        /// <summary>
        /// This GetModel is the transport-booking type, not the same-named type in the
        /// NavApiCommands namespace.
        /// </summary>
        public GetModel ResultAtExternalApiUrl { get; set; }
    }
}
