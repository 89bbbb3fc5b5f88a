/*
 * Converts objects between shapes by serializing them to JSON, renaming top-level property names
 * through a string map, and deserializing the result. WriteObject does the renaming and is shared
 * by the other conversions: Dynamic_T applies the map as given, Dynamic_IEnumerable applies
 * Dynamic_T to each element, and T_Dynamic inverts the map first. CreateMap separately pairs an
 * object's properties with those of a projection of it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Common.ContractTranslator
{
    public static class Extensions
    {
        /// <summary>
        /// Keys missing from the map keep their original name; for example, with a map of
        /// first_name to FirstName, a first_name property is written as FirstName.
        /// </summary>
        internal static void WriteObject(this Object instance, JsonTextWriter jsonWriter, IDictionary<String, String> map)
        {
            var jsonItems = new Dictionary<String, Object>();

            //Build dictionary for streaming writer
            using (var sr = new StringReader(JsonConvert.SerializeObject(instance)))
            using (var jr = new JsonTextReader(sr))
            {
                while (jr.Read())
                {
                    if (jr.TokenType == JsonToken.PropertyName)
                    {
                        var key = jr.Value.ToString();
                        // A repeated name keeps its first position but takes the last value read
                        // for it.
                        if (!jsonItems.ContainsKey(key)) jsonItems.Add(key, null);

                        // Reads the whole value after the name, a nested object or array included,
                        // so only top-level names are collected and renamed.
                        if (jr.Read()) jsonItems[key] = JToken.ReadFrom(jr);
                    }
                }
            }

            //Create output object
            jsonWriter.WriteStartObject();
            foreach (var key in jsonItems.Keys)
            {
                // A null map value also falls back to the original key.
                var writeKey = map.ContainsKey(key) ? map[key] : null;
                jsonWriter.WritePropertyName(writeKey == null ? key : writeKey);
                ((JToken)jsonItems[key]).WriteTo(jsonWriter);
            }
            jsonWriter.WriteEndObject();
        }

        /// <summary>
        /// Pairs properties by position, not by name: the projection's property at index i is
        /// matched with the instance's property at index i. The loop runs over the instance's
        /// property count, so extra projection properties are ignored.
        /// </summary>
        internal static IEnumerable<PropertyInfoMap> CreateMap<T>(this Object instance, Func<Object, T> projection)
        {
            var map = new List<PropertyInfoMap>();
            var projectionObject = projection(instance);

            var projectionProperties = projectionObject.GetType().GetProperties().ToList();
            var instanceProperties = instance.GetType().GetProperties().ToList();

            for (int i = 0; i < instanceProperties.Count; i++)
            {
                var projectionProperty = projectionProperties.ElementAtOrDefault(i);
                if (projectionProperty != null)
                    map.Add(new PropertyInfoMap(p => p.Name == projectionProperty.Name, projectionProperty.Name));
            }

            return map;
        }

        public static T Dynamic_T<T>(this Object instance, IDictionary<String, String> map)
        {
            var sb = new StringBuilder();

            // The using block must close before sb is read, so that the writer has flushed all of
            // its output.
            using (var jsonWriter = new JsonTextWriter(new StringWriter(sb)))
                WriteObject(instance, jsonWriter, map);

            return JsonConvert.DeserializeObject<T>(sb.ToString());
        }

        /// <summary>
        /// List form of Dynamic_T: maps each element of an array or sequence with the same map.
        /// </summary>
        public static IEnumerable<T> Dynamic_IEnumerable<T>(this Object instance, IDictionary<String, String> map)
        {
            // Inputs that are already sequences are iterated directly; anything else is first
            // converted to a JSON array.
            var items = instance as System.Collections.IEnumerable ?? JArray.FromObject(instance);

            // ToList maps every element immediately rather than lazily.
            return items.Cast<Object>().Select(item => item.Dynamic_T<T>(map)).ToList();
        }

        public static Object T_Dynamic<T>(this T instance, IDictionary<String, String> map)
        {
            var reverseMap = new Dictionary<string, string>();
            // Swaps keys and values so that renamed names map back to their sources; two keys with
            // the same value make Add throw.
            map.Keys.ToList().ForEach(k => reverseMap.Add(map[k], k));
            
            var sb = new StringBuilder();

            using (var jsonWriter = new JsonTextWriter(new StringWriter(sb)))
                WriteObject(instance, jsonWriter, reverseMap);

            // Without a target type, the result is Json.NET's own object tree rather than a typed
            // instance.
            return JsonConvert.DeserializeObject(sb.ToString());
        }
    }

    /// <summary>
    /// Marks a property that the translator copies by reference rather than deeply.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ShallowCloneAttribute : Attribute
    {
        public ShallowCloneAttribute(bool shallowClone)
        {
            ShallowClone = shallowClone;
        }

        public Boolean ShallowClone { get; }
    }

    public class PropertyInfoMap
    {
        /// <summary>
        /// Pairs a predicate that selects a property with the name it maps to.
        /// </summary>
        public PropertyInfoMap(Func<PropertyInfo, Boolean> condition, String name)
        {
            OnCondition = condition;
            Name = name;
        }

        public Func<PropertyInfo, Boolean> OnCondition { get; }
        public String Name { get; }
    }
}
