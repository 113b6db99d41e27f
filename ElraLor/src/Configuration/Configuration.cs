/*
 * Holds app settings that Newtonsoft.Json fills in: environment overlay, the AppCenter settings
 * string, the API base URL and a nested B2CSettings. B2CSettings keeps the tenant, client ID and
 * scopes, and builds each authority string from the tenant plus a policy name taken from
 * Constants. For example, Tenant "t" gives an AuthorityBase ending in "/tfp/t/", and Authority
 * adds the sign-up-sign-in policy after that slash.
 */
using ElraLor.Common.Constants;
using Newtonsoft.Json;

namespace ElraLor.Configuration
{
    public class Configuration : IConfiguration
    {
        string environmentOverlay;
        public string EnvironmentOverlay
        {
            get => environmentOverlay;
            set
            {
                environmentOverlay = value;
            }
        }

        string appCenterConfig;
        public string AppCenterConfig
        {
            get => appCenterConfig;
            set
            {
                appCenterConfig = value;
            }
        }

        string apiBaseUrl;
        public string ApiBaseUrl
        {
            get => apiBaseUrl;
            set
            {
                apiBaseUrl = value;
            }
        }

        B2CSettings b2CSettings;
        public B2CSettings B2CSettings
        {
            get => b2CSettings;
            set
            {
                b2CSettings = value;
            }
        }

        /// <summary>
        /// JsonConstructor makes Json.NET build the object with this empty constructor and then
        /// fill each property through its setter.
        /// </summary>
        [JsonConstructor]
        public Configuration()
        {
        }
    }

    public class B2CSettings
    {
        public string Tenant { get; set; }
        public string ClientID { get; set; }
        public string[] Scopes { get; set; }

        /// <summary>
        /// The trailing slash matters because every Authority property below puts the policy name
        /// straight after it.
        /// </summary>
        public string AuthorityBase => $"https://login.microsoftonline.com/tfp/{Tenant}/";
        /// <summary>
        /// This gives the same string as AuthoritySignUpSignIn.
        /// </summary>
        public string Authority => $"{AuthorityBase}{Constants.PolicySignUpSignIn}";
        public string AuthorityEditProfile => $"{AuthorityBase}{Constants.PolicyEditProfile}";
        public string AuthorityPasswordReset => $"{AuthorityBase}{Constants.PolicyResetPassword}";
        public string AuthoritySignUp => $"{AuthorityBase}{Constants.PolicySignUp}";
        public string AuthoritySignUpSignIn => $"{AuthorityBase}{Constants.PolicySignUpSignIn}";
        public string PolicySignUpSignIn => $"{Constants.PolicySignUpSignIn}";
        public string PolicyEditProfile => $"{Constants.PolicyEditProfile}";
        public string IOSKeyChainGroup => $"{Constants.IOSKeychainGroup}";
    }
}
