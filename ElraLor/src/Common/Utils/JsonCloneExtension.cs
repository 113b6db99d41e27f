/*
 * Deep-copies an object by serializing it to JSON with Json.NET and deserializing the result as a
 * new T.
 */
using Newtonsoft.Json;

namespace ElraLor.Common.Utils
{
    public static class JsonCloneExtension
    {
        public static T Clone<T>(this T instance)
        {
            var source = JsonConvert.SerializeObject(instance);
            return JsonConvert.DeserializeObject<T>(source);
        }
    }
}
