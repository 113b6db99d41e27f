/*
 * Every public method makes one MSAL call on the single client built in the constructor and turns
 * a successful result into a UserContext through UpdateUserInfo. SignInAsync, ResetPasswordAsync
 * and EditProfileAsync open the browser through Interactive. AcquireToken renews through Silent
 * for the account found under the sign-up/sign-in policy, and EditProfileAsync does the same after
 * its edit. Errors are logged and rethrown, except MsalUiRequiredException in AcquireToken, which
 * becomes a signed-out context. All methods share the client's token cache, so a successful
 * sign-in is what later lets AcquireToken succeed without a prompt.
 */
using ElraLor.Common.Utils;
using ElraLor.Configuration;
using ElraLor.Interfaces;
using ElraLor.Model;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Logger = ElraLor.Common.Utils.Logger;

namespace ElraLor.Services
{
    /// <summary>
    /// Signs the user in with Azure AD B2C through MSAL. A platform that registers an ICustomWebUi
    /// (its browser) or an IMsalHttpClientFactory (its network) with the DependencyService has them
    /// used; otherwise MSAL's own defaults apply. The same goes for a TokenCacheCallback, with which
    /// a platform that keeps no token cache of its own loads and saves MSAL's.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        private readonly B2CSettings _settings;
        private readonly IPublicClientApplication _pca;
        private readonly ICustomWebUi _webUi;

        public AuthenticationService(IConfiguration configuration)
        {
            _settings = configuration.B2CSettings;
            // Null when no platform registered a browser; Interactive then leaves MSAL's own
            // browser in place.
            _webUi = DependencyService.Get<ICustomWebUi>();

            var builder = PublicClientApplicationBuilder.Create(_settings.ClientID)
                .WithB2CAuthority(_settings.Authority)
                .WithRedirectUri($"msal{_settings.ClientID}://auth");

            var network = DependencyService.Get<IMsalHttpClientFactory>();
            if (network != null)
                builder = builder.WithHttpClientFactory(network);

            // MSAL keeps its iOS cache in the keychain, so the keychain group is set only on that
            // platform.
            if (Device.RuntimePlatform == Device.iOS)
                builder = builder.WithIosKeychainSecurityGroup(_settings.IOSKeyChainGroup);

            _pca = builder.Build();

            // UserTokenCache exists only on the built client, so this comes after Build. One
            // callback serves both hooks: it runs before each cache access to load the cache and
            // after each access to save it.
            var tokenCache = DependencyService.Get<TokenCacheCallback>();
            if (tokenCache != null)
            {
                _pca.UserTokenCache.SetBeforeAccess(tokenCache);
                _pca.UserTokenCache.SetAfterAccess(tokenCache);
            }
        }

        public async Task<UserContext> SignInAsync()
        {
            try
            {
                // No account is passed, and SelectAccount makes the B2C page offer a choice of
                // account even while a browser session exists.
                return UpdateUserInfo(await Interactive(_settings.Authority, null, Prompt.SelectAccount));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(SignInAsync), typeof(AuthenticationService).ToString());
                throw;
            }
        }

        public async Task<UserContext> AcquireToken()
        {
            try
            {
                var account = await GetSignInAccount();
                // With no cached account, the service is never contacted and the result is simply
                // a signed-out context.
                if (account == null)
                    return new UserContext { IsLoggedOn = false };

                // With forceRefresh false, MSAL returns the cached token while it is still valid
                // and renews it only when needed.
                return UpdateUserInfo(await Silent(account, false));
            }
            catch (MsalUiRequiredException)
            {
                // The session is over (expired or revoked); the caller asks the user to sign in again.
                return new UserContext { IsLoggedOn = false };
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(AcquireToken), typeof(AuthenticationService).ToString());
                throw;
            }
        }

        public async Task<UserContext> SignOutAsync()
        {
            try
            {
                // This removes every cached account under any policy, not only the sign-in
                // account, so AcquireToken finds none afterwards.
                foreach (var account in await _pca.GetAccountsAsync())
                    await _pca.RemoveAsync(account);

                return new UserContext { IsLoggedOn = false };
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(SignOutAsync), typeof(AuthenticationService).ToString());
                throw;
            }
        }

        public async Task<UserContext> EditProfileAsync()
        {
            try
            {
                var account = await GetSignInAccount();
                await Interactive(_settings.AuthorityEditProfile, account, Prompt.NoPrompt);
                // The sign-in account keeps the profile of its own last token (the next edit and
                // password reset open for its email): renew it, so that it stands as edited.
                return UpdateUserInfo(await Silent(account, true));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(EditProfileAsync), typeof(AuthenticationService).ToString());
                throw;
            }
        }

        public async Task<UserContext> ResetPasswordAsync()
        {
            try
            {
                var account = await GetSignInAccount();
                // Unlike EditProfileAsync, the reset flow's own token becomes the new user
                // context.
                return UpdateUserInfo(await Interactive(_settings.AuthorityPasswordReset, account, Prompt.NoPrompt));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ResetPasswordAsync), typeof(AuthenticationService).ToString());
                throw;
            }
        }

        private async Task<IAccount> GetSignInAccount()
        {
            // Accounts are filtered by the sign-up/sign-in policy, so an account cached by another
            // policy is not picked; the first match is used.
            var accounts = await _pca.GetAccountsAsync(_settings.PolicySignUpSignIn);
            return accounts.FirstOrDefault();
        }

        private Task<AuthenticationResult> Silent(IAccount account, bool forceRefresh)
        {
            // The main authority is used even when this runs right after an edit-profile flow.
            return _pca.AcquireTokenSilent(_settings.Scopes, account)
                .WithB2CAuthority(_settings.Authority)
                .WithForceRefresh(forceRefresh)
                .ExecuteAsync();
        }

        private Task<AuthenticationResult> Interactive(string authority, IAccount account, Prompt prompt)
        {
            // The parent activity or window lets MSAL show its sign-in page over the app, as it
            // needs on Android.
            var request = _pca.AcquireTokenInteractive(_settings.Scopes)
                .WithB2CAuthority(authority)
                .WithAccount(account)
                .WithPrompt(prompt)
                .WithParentActivityOrWindow(App.ParentActivityOrWindow);

            if (_webUi != null)
                request = request.WithCustomWebUi(_webUi);

            return request.ExecuteAsync();
        }

        private UserContext UpdateUserInfo(AuthenticationResult ar)
        {
            // The claims come from the ID token, not the access token. The "emails" claim is read
            // as a JSON array and its first entry is taken; if the claim is not an array,
            // EMailAddress stays null.
            var claims = Authentication.ParseIdToken(ar.IdToken);
            return new UserContext
            {
                IsLoggedOn = true,
                AuthenticationResult = ar,
                AccessToken = ar.AccessToken,
                Name = claims["name"]?.ToString(),
                UserIdentifier = claims["oid"]?.ToString(),
                GivenName = claims["given_name"]?.ToString(),
                FamilyName = claims["family_name"]?.ToString(),
                EMailAddress = (claims["emails"] as Newtonsoft.Json.Linq.JArray)?.FirstOrDefault()?.ToString()
            };
        }
    }
}
