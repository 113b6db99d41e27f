/*
 * Signed-in user details plus the MSAL authentication result. Setters are internal, so only code
 * in this assembly can fill them.
 */
using Microsoft.Identity.Client;

namespace ElraLor.Model
{
    public class UserContext
    {
        public string Name { get; internal set; }
        public string UserIdentifier { get; internal set; }
        public bool IsLoggedOn { get; internal set; }
        public string GivenName { get; internal set; }
        public string FamilyName { get; internal set; }
        public string EMailAddress { get; internal set; }
        public string AccessToken { get; internal set; }
        public AuthenticationResult AuthenticationResult { get; internal set; }
    }
}
