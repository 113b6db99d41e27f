// Stand-in for Akavache's cache implementations: JSON entries in memory, written through to one file when a file is given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    internal class JsonBlobCache : IBlobCache
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { Converters = { new ForcedKindConverter() } };
        readonly object gate = new object();
        readonly string file;
        readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        public JsonBlobCache(string file)
        {
            this.file = file;
            if (file != null && File.Exists(file))
            {
                entries = JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(file));
            }
        }

        public IObservable<T> GetObject<T>(string key)
        {
            return Run(() => Read<T>(Find(key) ?? throw new KeyNotFoundException($"The key '{key}' is not in the cache.")));
        }

        public IObservable<Unit> InsertObject<T>(string key, T value)
        {
            return Run(() => Store(key, value));
        }

        public IObservable<T> GetAndFetchLatest<T>(string key, Func<Task<T>> fetchFunc, Func<DateTimeOffset, bool> fetchPredicate)
        {
            var results = new ReplaySubject<T>();
            try
            {
                var cached = Find(key);
                if (cached != null)
                {
                    results.OnNext(Read<T>(cached));
                }
                if (cached == null || fetchPredicate(cached.CreatedAt))
                {
                    _ = FetchAsync(key, fetchFunc, results);
                }
                else
                {
                    results.OnCompleted();
                }
            }
            catch (Exception ex)
            {
                results.OnError(ex);
            }
            return results;
        }

        public IObservable<Unit> InvalidateObject<T>(string key)
        {
            return Run(() => Change(() => entries.Remove(key)));
        }

        public IObservable<Unit> InvalidateAllObjects<T>()
        {
            return Run(() => Change(() =>
            {
                foreach (var key in entries.Where(e => e.Value.Type == typeof(T).FullName).Select(e => e.Key).ToList())
                {
                    entries.Remove(key);
                }
            }));
        }

        public IObservable<Unit> InvalidateAll()
        {
            return Run(() => Change(entries.Clear));
        }

        public IObservable<Unit> Flush()
        {
            return Run(() => Change(() => { }));
        }

        async Task FetchAsync<T>(string key, Func<Task<T>> fetchFunc, ISubject<T> results)
        {
            T fresh;
            try
            {
                fresh = await fetchFunc();
                Store(key, fresh);
            }
            catch (Exception ex)
            {
                results.OnError(ex);
                return;
            }
            results.OnNext(fresh);
            results.OnCompleted();
        }

        // Runs the work now, so nothing waits for a subscriber; the result is replayed to each subscriber.
        static IObservable<T> Run<T>(Func<T> work)
        {
            try
            {
                return Observable.Return(work());
            }
            catch (Exception ex)
            {
                return Observable.Throw<T>(ex);
            }
        }

        static T Read<T>(Entry entry)
        {
            return JsonConvert.DeserializeObject<T>(entry.Json, settings);
        }

        Entry Find(string key)
        {
            lock (gate)
            {
                return entries.TryGetValue(key, out var entry) ? entry : null;
            }
        }

        Unit Store<T>(string key, T value)
        {
            var entry = new Entry { Type = typeof(T).FullName, CreatedAt = DateTimeOffset.Now, Json = JsonConvert.SerializeObject(value, settings) };
            return Change(() => entries[key] = entry);
        }

        /// <summary>
        /// Each change rewrites the whole cache as one indented JSON file, written to a temporary
        /// file and then swapped in. Akavache's persistent caches differ: they keep their entries
        /// in a SQLite database.
        /// </summary>
        Unit Change(Action change)
        {
            lock (gate)
            {
                change();
                if (file != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    var temp = file + ".tmp";
                    File.WriteAllText(temp, JsonConvert.SerializeObject(entries, Formatting.Indented));
                    if (File.Exists(file))
                    {
                        File.Replace(temp, file, null);
                    }
                    else
                    {
                        File.Move(temp, file);
                    }
                }
            }
            return Unit.Default;
        }

        class Entry
        {
            public string Type { get; set; }
            public DateTimeOffset CreatedAt { get; set; }
            public string Json { get; set; }
        }

        // Gives each DateTime read back the kind BlobCache.ForcedDateTimeKind asks for.
        class ForcedKindConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                var value = reader.Value as DateTime? ?? DateTime.Parse((string)reader.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return BlobCache.ForcedDateTimeKind switch
                {
                    null => value,
                    DateTimeKind.Utc => value.ToUniversalTime(),
                    DateTimeKind.Local => value.ToLocalTime(),
                    _ => DateTime.SpecifyKind(value, DateTimeKind.Unspecified)
                };
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
