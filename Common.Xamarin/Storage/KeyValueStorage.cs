using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Common.Storage
{
    /// <summary>
    /// Values kept on the device across runs, by key.
    /// </summary>
    public interface IKeyValueStorage
    {
        T GetValue<T>(string key);

        void SetValue<T>(string key, T value);
    }

    /// <summary>
    /// Keeps each value as JSON in the device's preferences; a missing key reads as the default.
    /// </summary>
    public class PreferencesKeyValueStorage : IKeyValueStorage
    {
        public T GetValue<T>(string key)
        {
            var json = Preferences.Get(key, null);
            return json == null ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        public void SetValue<T>(string key, T value)
        {
            Preferences.Set(key, JsonConvert.SerializeObject(value));
        }
    }
}
