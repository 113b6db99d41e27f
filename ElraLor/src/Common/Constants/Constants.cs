using System.Collections.Generic;

namespace ElraLor.Common.Constants
{
    /// <summary>
    /// Fixed values of the app: Azure AD B2C policy names (as ApplicationSettings holds them), the
    /// iOS keychain group, and the zone icon and temperature colour lists.
    /// </summary>
    public static class Constants
    {
        public static string PolicySignUpSignIn => ApplicationSettings.PolicySignUpSignIn;
        public static string PolicyEditProfile => ApplicationSettings.PolicyEditProfile;
        public static string PolicyResetPassword => ApplicationSettings.PolicyResetPassword;
        public static string PolicySignUp => ApplicationSettings.PolicySignUp;
        public const string IOSKeychainGroup = "com.microsoft.adalcache";

        /// <summary>
        /// Icons a zone can be given. Each needs a large variant named with "big_" after "ic_"
        /// (ic_bed, ic_big_bed); the first is the default.
        /// </summary>
        public static readonly List<string> ZoneIconList = new List<string> { "ic_bed", "ic_sofa", "ic_kitchen", "ic_bath" };

        /// <summary>
        /// Colours a zone icon can be given; the first is the default.
        /// </summary>
        public static readonly List<string> ZoneIconColorList = new List<string> { "#FFE03676", "#FF4D3A83", "#FF72246C" };

        /// <summary>
        /// Page background for each selectable temperature, cool to warm: index 0 is 7 degrees and
        /// index 23 is 30 degrees.
        /// </summary>
        public static readonly List<string> TemperatureColourList = new List<string>
        {
            "#FF5B8BD0", "#FF6187CB", "#FF6784C6", "#FF6D80C1", "#FF737DBC", "#FF7979B7", "#FF7F75B2", "#FF8572AD",
            "#FF8B6EA8", "#FF916BA3", "#FF97679E", "#FF9D6399", "#FFA26093", "#FFA85C8E", "#FFAE5889", "#FFB45584",
            "#FFBA517F", "#FFC04E7A", "#FFC64A75", "#FFCC4670", "#FFD2436B", "#FFD83F66", "#FFDE3C61", "#FFE4385C"
        };
    }
}
