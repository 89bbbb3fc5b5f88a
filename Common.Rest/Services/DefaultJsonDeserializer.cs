/*
 * Turns JSON response bodies into typed objects with Newtonsoft.Json, advertising the JSON media
 * types it accepts.
 */
using Newtonsoft.Json;
using RestSharp.Portable;

namespace Common.Services
{
    public class DefaultJsonDeserializer : IRestServiceDeserializer
    {
        private JsonSerializerSettings _serializerSettings;

        public DefaultJsonDeserializer(JsonSerializerSettings serializerSettings = null)
        {
            // Settings passed in replace the defaults entirely; the defaults skip reference loops
            // and prefer ISerializable contracts.
            _serializerSettings = serializerSettings ?? new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                ContractResolver = new PreferISerializableContractResolver()
            };
        }

        /// <summary>
        /// A new array is built on each read.
        /// </summary>
        public string[] ContentTypes => new string[] {
            "application/json",
            "text/json",
            "text/javascript",
            "text/x-json"
        };

        public T Deserialize<T>(IRestResponse response)
        {
            // Works from the response body as text, using the settings chosen in the constructor.
            return JsonConvert.DeserializeObject<T>(response.Content, _serializerSettings);
        }
    }
}
