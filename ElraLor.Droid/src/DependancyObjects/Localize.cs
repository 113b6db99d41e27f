using ElraLor.Common.DependancyService;
using ElraLor.Common.Utils;
using Java.Util;
using System;
using System.Globalization;
using System.Threading;

[assembly: Xamarin.Forms.Dependency(typeof(ElraLor.Droid.DependancyObjects.Localize))]

namespace ElraLor.Droid.DependancyObjects
{
    public class Localize : ILocalize
    {
        public void SetLocale(CultureInfo ci)
        {
            // Only the calling thread changes: CurrentCulture drives number and date formatting,
            // and CurrentUICulture drives resource lookup.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            Console.WriteLine("CurrentCulture set: " + ci.Name);
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            var netLanguage = "en";
            Locale androidLocale = Java.Util.Locale.Default;
            // Example: a locale printed as "en_US" becomes "en-US" and passes through the
            // remapping unchanged, while "in_ID" becomes "id-ID". The initial "en" is always
            // overwritten here.
            netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));

            CultureInfo ci = null;
            try
            {
                ci = new CultureInfo(netLanguage);
            }
            catch (CultureNotFoundException ex1)
            {
                // Second attempt uses only the language code. If that also fails, "en" is the last
                // resort, so every path assigns a culture and the method never returns null.
                try
                {
                    var fallback = ToDotnetFallbackLanguage(new PlatformCulture(netLanguage));
                    Console.WriteLine(netLanguage + " failed, trying " + fallback + " (" + ex1.Message + ")");
                    ci = new CultureInfo(fallback);
                }
                catch (CultureNotFoundException ex2)
                {
                    Console.WriteLine(netLanguage + " couldn't be set, using 'en' (" + ex2.Message + ")");
                    ci = new CultureInfo("en");
                }
            }
            return ci;
        }

        string AndroidToDotnetLanguage(string androidLanguage)
        {
            Console.WriteLine("Android Language:" + androidLanguage);

            var netLanguage = androidLanguage;
            // Only these exact full tags are remapped; every other tag is returned unchanged for
            // CultureInfo to accept or reject.
            switch (androidLanguage)
            {
                case "ms-BN":   // "Malaysian (Brunei)" not supported .NET culture
                case "ms-MY":   // "Malaysian (Malaysia)" not supported .NET culture
                case "ms-SG":   // "Malaysian (Singapore)" not supported .NET culture
                    netLanguage = "ms"; // closest supported
                    break;
                case "in-ID":      // "Indonesian (Indonesia)" has different code in  .NET 
                    netLanguage = "id-ID"; // correct code for .NET
                    break;
                case "gsw-CH":  // "Schwiizertüütsch (Swiss German)" not supported .NET culture
                    netLanguage = "de-CH"; // closest supported
                    break;

            }

            Console.WriteLine(".NET Language/Locale:" + netLanguage);

            return netLanguage;
        }

        string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            Console.WriteLine(".NET Fallback Language:" + platCulture.LanguageCode); //the 2-letter code derived ultimately from Android

            var netLanguage = platCulture.LanguageCode;

            // Only "gsw" is remapped; any other language code passes through as is.
            switch (platCulture.LanguageCode)
            {
                case "gsw":
                    netLanguage = "de-CH"; // equivalent to German (Switzerland) for this app
                    break;
            }

            Console.WriteLine(".NET Fallback Language/Locale:" + netLanguage + " (application-specific)");

            return netLanguage;
        }
    }
}
