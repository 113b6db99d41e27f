/*
 * Gathers app-wide settings: the service base address, a logging flag, an environment label, the
 * AppCenterConfig string, and the sign-in tenant, client, scopes and policy names. The authority
 * strings are built from the tenant and policy names when the class is first initialized.
 */
namespace ElraLor.Common.Constants
{
    /// <summary>
    /// Global variables for application
    /// </summary>
    public static class ApplicationSettings
    {
        /// <summary>
        /// This is the only const member. The rest are mutable static fields that any code can
        /// reassign at runtime.
        /// </summary>
        public const string ApiBaseUrl = "https://mobileapp-dev.example";

        public static bool IncludeDateTimeInLogs = false;
        public static string Environment = "!!DEV!!";
        public static string AppCenterConfig = "ios=<ios-app-secret>;android=<android-app-secret>;";

        public static string Tenant = "tenant-b2c.example";
        public static string ClientID = "<client-id>";
        public static string[] Scopes = { "https://tenant-b2c.example/Mobile/read" };

        public static string PolicySignUpSignIn = "B2C_1_ElraLorSignupSignin";
        public static string PolicyEditProfile = "B2C_1_ElraLorEditProfile";
        public static string PolicyResetPassword = "B2C_1_ElraLorPasswordReset";
        public static string PolicySignUp = "B2C_1_ElraLorSignUp";

        /// <summary>
        /// Static field initializers run in textual order, so AuthorityBase is built from Tenant
        /// once, at class initialization. Assigning a new Tenant later does not update
        /// AuthorityBase or any of the Authority strings below.
        /// </summary>
        public static string AuthorityBase = $"https://login.microsoftonline.com/tfp/{Tenant}/";

        public static string Authority = AuthorityBase + PolicySignUpSignIn;
        public static string AuthorityEditProfile = AuthorityBase + PolicyEditProfile;
        public static string AuthorityPasswordReset = AuthorityBase + PolicyResetPassword;
        public static string AuthoritySignUp = AuthorityBase + PolicySignUp;
        /// <summary>
        /// This builds the same string as Authority, because both append PolicySignUpSignIn.
        /// </summary>
        public static string AuthoritySignUpSignIn = AuthorityBase + PolicySignUpSignIn;
    }
}
