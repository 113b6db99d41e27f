// Stand-in for Syncfusion.Licensing's SyncfusionLicenseProvider: the licence check accepts no key, so the controls run unlicensed.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>Hook for the phone: the licence notice to show beside Syncfusion controls; never null, as no key is valid.</summary>
        public static string LicenseNotice { get; private set; } =
            "Syncfusion licence: no licence key registered; the controls run unlicensed.";

        public static void RegisterLicense(string licenseKey)
        {
            // No key is issued for these controls, so every key fails validation and the notice stays.
            LicenseNotice = string.IsNullOrWhiteSpace(licenseKey)
                ? "Syncfusion licence: an empty licence key was registered; the controls run unlicensed."
                : "Syncfusion licence: the registered licence key is not valid; the controls run unlicensed.";
            Console.Error.WriteLine(LicenseNotice);
        }
    }
}
