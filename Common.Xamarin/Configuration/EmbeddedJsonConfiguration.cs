using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Common.Configuration
{
    /// <summary>
    /// Settings read as typed objects, whole or by section.
    /// </summary>
    public interface IConfiguration
    {
        T GetAs<T>();

        T GetAs<T>(string section);

        /// <summary>
        /// Reads a section into the shape of the template, which may be an anonymous object.
        /// </summary>
        T GetAs<T>(string section, T template);

        T GetValueOrDefault<T>(string key, T defaultValue);
    }

    /// <summary>
    /// Settings from the JSON files embedded in the given assemblies (resources whose name ends
    /// with appsettings.json); a later file overrides the keys of an earlier one.
    /// </summary>
    public class EmbeddedJsonConfiguration : IConfiguration
    {
        private readonly JObject _settings = new JObject();

        public EmbeddedJsonConfiguration FromAssembly(Assembly[] assemblies)
        {
            foreach (var assembly in assemblies)
            {
                foreach (var name in assembly.GetManifestResourceNames().Where(x => x.EndsWith("appsettings.json")))
                {
                    using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                    {
                        _settings.Merge(JObject.Parse(reader.ReadToEnd()));
                    }
                }
            }

            return this;
        }

        public T GetAs<T>()
        {
            return _settings.ToObject<T>();
        }

        public T GetAs<T>(string section)
        {
            var token = _settings.SelectToken(section);
            return token == null ? default(T) : token.ToObject<T>();
        }

        public T GetAs<T>(string section, T template)
        {
            var token = _settings.SelectToken(section);
            return token == null ? template : token.ToObject<T>();
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            var token = _settings.SelectToken(key);
            return token == null || token.Type == JTokenType.Null ? defaultValue : token.ToObject<T>();
        }
    }
}
