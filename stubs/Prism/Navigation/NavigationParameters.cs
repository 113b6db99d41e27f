// Stand-in for Prism.Forms 7.1's NavigationParameters: ordered key/value pairs with typed reads.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value)
        {
            entries.Add(new KeyValuePair<string, object>(key, value));
        }

        public bool ContainsKey(string key) => entries.Exists(e => e.Key == key);

        /// <summary>Missing or null gives default(T); otherwise the value as T, converted when it is not one (query-string values are strings).</summary>
        public T GetValue<T>(string key)
        {
            var entry = entries.Find(e => e.Key == key);
            if (entry.Value == null)
            {
                return default;
            }
            if (entry.Value is T value)
            {
                return value;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
            {
                return (T)(entry.Value is string name ? Enum.Parse(type, name, true) : Enum.ToObject(type, entry.Value));
            }
            if (type == typeof(Guid))
            {
                return (T)(object)Guid.Parse(entry.Value.ToString());
            }
            return (T)Convert.ChangeType(entry.Value, type);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // One segment's parameters: its query string ("a=1&b=2") first, then the caller's parameters.
        internal static NavigationParameters ForSegment(string query, INavigationParameters parameters)
        {
            var result = new NavigationParameters();
            foreach (var pair in (query ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                result.Add(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : null);
            }
            if (parameters != null)
            {
                result.entries.AddRange(parameters);
            }
            return result;
        }
    }
}
