// Stand-in for Xamarin.Essentials 1.8.1 FileSystem, Preferences and SecureStorage: JSON files in the app's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The app's private folders.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>
        /// $MOBILE_APP_DATA if set, else "Mobile" under the user's local application data; created on first use.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("MOBILE_APP_DATA");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mobile");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    /// <summary>
    /// The app's settings, kept in preferences.json in the app's data folder.
    /// </summary>
    public static class Preferences
    {
        private static readonly KeyValueFile Store = new KeyValueFile("preferences.json");

        public static bool ContainsKey(string key) => Store.Get(key) != null;

        public static void Remove(string key) => Store.Set(key, null);

        public static void Clear() => Store.Clear();

        public static string Get(string key, string defaultValue) => Store.Get(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);

        public static int Get(string key, int defaultValue) => Get(key, defaultValue, s => int.Parse(s, CultureInfo.InvariantCulture));

        public static long Get(string key, long defaultValue) => Get(key, defaultValue, s => long.Parse(s, CultureInfo.InvariantCulture));

        public static double Get(string key, double defaultValue) => Get(key, defaultValue, s => double.Parse(s, CultureInfo.InvariantCulture));

        public static DateTime Get(string key, DateTime defaultValue) =>
            Get(key, defaultValue, s => DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));

        public static void Set(string key, string value) => Store.Set(key, value);

        public static void Set(string key, bool value) => Store.Set(key, value.ToString());

        public static void Set(string key, int value) => Store.Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, long value) => Store.Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, double value) => Store.Set(key, value.ToString("R", CultureInfo.InvariantCulture));

        public static void Set(string key, DateTime value) => Store.Set(key, value.ToString("O", CultureInfo.InvariantCulture));

        private static T Get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            var value = Store.Get(key);
            return value == null ? defaultValue : parse(value);
        }
    }

    /// <summary>
    /// Secrets such as accounts, kept in secure-storage.json in the app's data folder (not encrypted on the host).
    /// </summary>
    public static class SecureStorage
    {
        private static readonly KeyValueFile Store = new KeyValueFile("secure-storage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

        /// <summary>
        /// A null value removes the key here, where Xamarin.Essentials throws
        /// ArgumentNullException.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var found = Store.Get(key) != null;
            Store.Set(key, null);
            return found;
        }

        public static void RemoveAll() => Store.Clear();
    }

    /// <summary>
    /// A string map in a JSON file in FileSystem.AppDataDirectory, read and written on each call.
    /// </summary>
    internal sealed class KeyValueFile
    {
        private readonly object _gate = new object();
        private readonly string _name;

        public KeyValueFile(string name)
        {
            _name = name;
        }

        private string Path => System.IO.Path.Combine(FileSystem.AppDataDirectory, _name);

        public string Get(string key)
        {
            lock (_gate)
            {
                return Read().TryGetValue(key, out var value) ? value : null;
            }
        }

        /// <summary>
        /// Stores the value; null removes the key.
        /// </summary>
        public void Set(string key, string value)
        {
            lock (_gate)
            {
                var values = Read();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                File.WriteAllText(Path, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        public void Clear()
        {
            lock (_gate)
            {
                File.Delete(Path);
            }
        }

        private Dictionary<string, string> Read() =>
            File.Exists(Path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path)) ?? new Dictionary<string, string>() : new Dictionary<string, string>();
    }
}
