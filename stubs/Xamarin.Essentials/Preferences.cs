// Stand-in for Xamarin.Essentials' Preferences: the app's settings kept in one JSON file, so they survive a restart.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();
        static Dictionary<string, object> values;

        // <LocalApplicationData>/<app's entry assembly name>.Preferences.json
        static readonly string file = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            (Assembly.GetEntryAssembly()?.GetName().Name ?? "App") + ".Preferences.json");

        public static int Get(string key, int defaultValue) => Read(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);

        public static void Set(string key, int value) => Write(key, value);

        public static void Set(string key, bool value) => Write(key, value);

        /// <summary>
        /// A null string is stored as null here, so a later Get returns null rather than its
        /// default, unlike Xamarin.Essentials, which removes the key on a null value.
        /// </summary>
        public static void Set(string key, string value) => Write(key, value);

        static T Read<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            }
        }

        static void Write(string key, object value)
        {
            lock (gate)
            {
                Load()[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file + ".tmp", JsonConvert.SerializeObject(values, Formatting.Indented));
                if (File.Exists(file))
                {
                    File.Replace(file + ".tmp", file, null);
                }
                else
                {
                    File.Move(file + ".tmp", file);
                }
            }
        }

        static Dictionary<string, object> Load()
        {
            if (values == null)
            {
                var keepStrings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
                values = File.Exists(file)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file), keepStrings)
                    : new Dictionary<string, object>();
            }
            return values;
        }
    }
}
