// Stand-in for Xamarin.Essentials' AppInfo: the version of the running app, i.e. of the phone's entry assembly.
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString => Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0";
    }
}
