/*
 * Writes request bodies as UTF-8 JSON with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using RestSharp.Portable;
using System.Text;

namespace Common.Services
{
    public class DefaultJsonSerializer : ISerializer
    {
        private JsonSerializerSettings _serializerSettings;

        public string ContentType { get; set; } = "application/json";

        public DefaultJsonSerializer(JsonSerializerSettings serializerSettings = null)
        {
            // Supplied settings replace these defaults, which match the deserializer's defaults so
            // both directions see the same contracts.
            _serializerSettings = serializerSettings ?? new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                ContractResolver = new PreferISerializableContractResolver()
            };
        }

        public byte[] Serialize(object obj)
        {
            string s = JsonConvert.SerializeObject(obj, _serializerSettings);
            // Encoding.UTF8.GetBytes writes no byte-order mark.
            return Encoding.UTF8.GetBytes(s);
        }
    }
}
