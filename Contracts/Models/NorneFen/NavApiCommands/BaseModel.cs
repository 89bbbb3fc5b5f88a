/*
 * Models of external API commands: BaseModel holds the routing fields and up to five primary-key
 * values; GetModel adds an entity tag and a Processed flag, PostModel adds nothing, and PatchModel
 * carries only an id, a tag and a flag.
 */
using Common.Data;
using Contracts.Enumerations.NorneFen.NavApiCommands;

namespace Contracts.Models.NorneFen.NavApiCommands
{
    public class BaseModel : IdentityModel<string>
    {
        public string ApiCategory { get; set; }
        public string Command { get; set; }
        public string ApiTableName { get; set; }
        public string ExternalApiUrl { get; set; }
        public string ExternalApiMethod { get; set; }
        /// <summary>
        /// Up to five key values sit in fixed slots, and an unused slot stays null.
        /// </summary>
        public string PkFieldValue_1 { get; set; }  
        public string PkFieldValue_2 { get; set; }  
        public string PkFieldValue_3 { get; set; }  
        public string PkFieldValue_4 { get; set; }  
        public string PkFieldValue_5 { get; set; }       
    }

    public class GetModel : BaseModel
    {
        public string OdataEtag { get; set; }
        public bool Processed { get; set; }

    }
    public class PostModel : BaseModel
    {     
    }
    public class PatchModel : IdentityModel<string>
    {
        public string OdataEtag { get; set; }
        public bool Processed { get; set; }
    }
}
