/*
 * Makes Newtonsoft.Json serialize ISerializable types through their own serialization methods
 * instead of their public members.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Linq;
using System.Runtime.Serialization;

namespace Common.Services
{
    public class PreferISerializableContractResolver : DefaultContractResolver
    {
        protected override JsonContract CreateContract(System.Type objectType)
        {
            var contract = base.CreateContract(objectType);

            // Switches only when the base resolver made an object contract, the type implements
            // ISerializable, the resolver is not set to ignore that interface, and no
            // JsonContainer attribute such as [JsonObject] overrides it.
            if (!IgnoreSerializableInterface && contract is JsonObjectContract && typeof(ISerializable).IsAssignableFrom(objectType) && !objectType.GetCustomAttributes(true).OfType<JsonContainerAttribute>().Any())
            {
                contract = CreateISerializableContract(objectType);
            }

            return contract;
        }
    }
}
