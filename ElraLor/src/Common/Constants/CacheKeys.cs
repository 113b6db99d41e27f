/*
 * Names the keys under which values are stored in the phone's cache. Keys containing {0} are
 * templates that are formatted with an id, giving one entry per site or item.
 */
namespace ElraLor.Common.Constants
{
    /// <summary>
    /// Constants for Cache on phone
    /// </summary>
    public class CacheKeys
    {
        /// <summary>
        /// A stored value is found again only under the exact same string, so changing a key's text
        /// leaves earlier saved entries unreachable.
        /// </summary>
        public const string CurrentUser = "CurrentUser";
        public const string Sites = "Sites";
        public const string Schedules = "Schedules";
        /// <summary>
        /// Format this with a site id to get one zone entry per site; site 7 gives "Zones7".
        /// </summary>
        public const string ZonesInSite = "Zones{0}";
        public const string TemperatureUnit = "TemperatureUnit";
        public const string AddApplianceRequest = "AddApplianceRequest";
        /// <summary>
        /// The stored key text differs from the constant's name. The string, not the name, is what
        /// must stay stable.
        /// </summary>
        public const string ApplianceNetworkSettings = "ApplianceBLENetworkSettings";
        public const string Timezones = "Timezones";
        public const string WifiNetworks = "WifiNetworks";
        public const string SiteUsers = "SiteUsers";
        public const string Notifications = "Notifications";
        public const string HasUnreadNotifications = "HasUnreadNotifications";
        /// <summary>
        /// These help-card keys are per-item templates; for example, formatting with 3 gives
        /// "ShowSiteInfoCards3".
        /// </summary>
        public const string SHOW_HELP_CARDS_SITE_KEY = "ShowSiteInfoCards{0}";
        public const string SHOW_HELP_CARDS_ZONE_KEY = "ShowZoneInfoCards{0}";
        public const string SHOW_HELP_CARDS_APPLIANCE_KEY = "ShowApplianceInfoCards{0}";
        public const string SHOW_ENVIRONMENT_OVERLAY = "ShowEnvironmentOverlay";
        /// <summary>
        /// This is another key whose stored text does not match its constant name.
        /// </summary>
        public const string AzureRegistrationId = "AzureNotificationToken";
        public const string PnsHandle = "pnsHandle";
        public const string UnreadNotifications = "UnreadNotifications";
    }
}
