// Stand-in for Microsoft.AppCenter (AppCenter, Analytics, Crashes): writes each call as one line to the log (standard error).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// The app secret is ignored and nothing leaves the process, unlike Microsoft's
        /// AppCenter.Start, which configures the SDK with that secret and starts the listed
        /// services.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Console.Error.WriteLine($"AppCenter started: {string.Join(", ", services.Select(s => s.Name))}");
        }

        internal static string Describe(IDictionary<string, string> properties)
        {
            return properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine($"AppCenter event: {name}{AppCenter.Describe(properties)}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine($"AppCenter error: {exception.GetType().FullName}: {exception.Message}{AppCenter.Describe(properties)}");
        }
    }
}
