// Stand-in for RestSharp.Portable 3.x (RestSharp.Portable.Deserializers): the stock JSON deserializer, reading through Newtonsoft.Json.
using Newtonsoft.Json;

namespace RestSharp.Portable.Deserializers
{
    /// <summary>
    /// The handler RestClient registers for JSON content types until it is replaced.
    /// </summary>
    public class JsonDeserializer : IDeserializer
    {
        public T Deserialize<T>(IRestResponse response)
        {
            return JsonConvert.DeserializeObject<T>(response.Content);
        }
    }
}
