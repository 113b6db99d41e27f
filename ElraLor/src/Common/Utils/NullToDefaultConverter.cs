using System;
using Newtonsoft.Json;

namespace ElraLor.Common.Utils
{
    /// <summary>
    /// Reads a JSON null as default(T) (e.g. Guid.Empty) instead of failing; other values are read
    /// as T. Writing is left to Json.NET.
    /// </summary>
    public class NullToDefaultConverter<T> : JsonConverter<T>
    {
        public override bool CanWrite => false;

        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return reader.TokenType == JsonToken.Null ? default(T) : serializer.Deserialize<T>(reader);
        }

        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
