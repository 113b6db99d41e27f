/*
 * Drives the sign-in screen: the sign-in command clears any earlier session, runs the interactive
 * sign-in, syncs the user with the API and caches the result. It then either finishes setup or
 * opens the terms dialog. When OnNavigatedTo receives a termsResult, it finishes setup if the
 * value is true or signs out if it is false. Finishing setup registers for push notifications,
 * starts a background prefetch into the local Akavache cache, and goes back to the root or
 * overview page on the main thread. CanNavigate makes each command ignore taps while one is
 * running, and IsBusy drives the busy state.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.DependancyService;
using ElraLor.Common.Utils;
using FFImageLoading;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using Prism.Navigation;
using ElraLor.Configuration;
using ElraLor.Interfaces;
using ElraLor.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using DependencyService = Xamarin.Forms.DependencyService;
using Logger = ElraLor.Common.Utils.Logger;

namespace ElraLor.ViewModels
{
    public class LoginSignupViewModel : BaseViewModel
    {
        private IConfiguration _configuration;
        public Action LoginComplete;
        private readonly DialogMessages _dialogMessages;
        private readonly IAPIService _apiService;
        private readonly IAuthenticationService _authenticationService;

        public ICommand UserSignInSignUpCommand { get; set; }


        public ICommand InfoCardsCommand { get; set; }


        public LoginSignupViewModel(
            INavigationService navigationService,
            IAPIService apiService,
            DialogMessages dialogMessages,
            IConfiguration configuration,
            IAuthenticationService authenticationService)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            _configuration = configuration;
            _authenticationService = authenticationService;
            UserSignInSignUpCommand =
                new Command(ExecuteUserSignInSignUpCommand);
            // Both commands run async void handlers, so each handler catches its own exceptions
            // and resets CanNavigate in a finally block.
            InfoCardsCommand = new Command(ExecuteInfoCardsCommand);

            try
            {
                // The null-conditional calls skip a preload when no image service instance exists.
                // Any exception is logged and construction continues.
                ImageService.Instance?.LoadCompiledResource("temp_circle")?.Preload();
                ImageService.Instance?.LoadCompiledResource("shades")?.Preload();
                ImageService.Instance?.LoadCompiledResource("bg_solid")?.Preload();
                ImageService.Instance?.LoadCompiledResource("logo_login")?.Preload();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Error preloading images", typeof(LoginSignupViewModel).ToString(), "");
            }

            Environment = _configuration.EnvironmentOverlay;
            // Xamarin.Essentials Preferences returns true when the "ShowEnvironmentOverlay" key
            // was never stored, so the overlay shows by default.
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }

        
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(LoginSignupViewModel).ToString(), "");

            }
        }
        
        /// <summary>
        /// Reacts only when the parameters carry "termsResult". True runs the same completion steps
        /// as a successful sign-in, and false clears the session through SignOut. Because this is
        /// async void, errors are logged and IsBusy is reset here.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("termsResult"))
                {
                    var termsResult = parameters.GetValue<bool>("termsResult");

                    if (termsResult)
                    {
                        // IsBusy is left true on success, so the busy state lasts until the page
                        // is left.
                        IsBusy = true;
                        RegisterForNotifications();
                        PrefetchData();
                        // RegisterForNotifications runs synchronously and PrefetchData returns at
                        // once, so navigation is queued on the main thread right after both start.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                        {
                            await GoBackToRootOrOverview();
                        });
                    }
                    else
                    {
                        // Do not accept terms
                        await SignOut();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(LoginSignupViewModel).ToString(), "");
                IsBusy = false;
            }
        }


        /// <summary>
        /// Sends the MSAL result to the API through SyncUserDetails and stores the returned user
        /// under "CurrentUser" in the LocalMachine cache. RegisterForNotifications reads that key
        /// later. The returned user can be null, and the caller reads TermsAccepted from it.
        /// </summary>
        public async Task<User> UpdateUserInfo(AuthenticationResult ar)
        {
            JObject user = Authentication.ParseIdToken(ar.IdToken);

            Logger.LogEvent("Calling API to sign in user", "UpdateUserInfo",
                typeof(LoginSignupViewModel).ToString());
            var updateUserResult = await _apiService.SyncUserDetails(ar);

            await BlobCache.LocalMachine.InsertObject("CurrentUser", updateUserResult.User);
            // If the API returned no user, CurrentUserId becomes null, but the "CurrentUser"
            // insert has already run.
            App.CurrentUserId = updateUserResult.User?.Id;

            // "Sites" is written only when the API returned a list; otherwise the key is left as
            // it was.
            if (updateUserResult.Sites != null)
            {
                await BlobCache.LocalMachine.InsertObject("Sites", updateUserResult.Sites);
            }

            return updateUserResult.User;
        }

        /// <summary>
        /// Opens InfoCardPage with the intro card list. The finally block re-enables navigation
        /// even when NavigateAsync throws.
        /// </summary>
        private async void ExecuteInfoCardsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        { "cardsList", InfoCardLists.IntroCards }
                    };
                    await NavigationService.NavigateAsync($"InfoCardPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex,
                        "ExecuteInfoCardsCommand", typeof(LoginSignupViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteUserSignInSignUpCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                IsBusy = true;
                try
                {
                    // Signing out first clears app properties, the auth session and the cache, so
                    // nothing from an earlier account carries over into this sign-in.
                    await SignOut();
                    // The status bar is hidden while the sign-in UI is shown. The finally block
                    // shows it again even if SignInAsync throws before the next line runs.
                    DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();
                    var result = await _authenticationService.SignInAsync();
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();

                    var userResult = await UpdateUserInfo(result.AuthenticationResult);

                    // With terms accepted, setup finishes at once. Otherwise the terms dialog
                    // opens, and OnNavigatedTo handles any termsResult it is later given.
                    if (userResult.TermsAccepted)
                    {
                        RegisterForNotifications();
                        PrefetchData();
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                        {
                            await GoBackToRootOrOverview();
                        });
                    }
                    //Show the terms dialog
                    else
                    {
                        await NavigationService.NavigateAsync("DialogMessageTerms");
                    }
                }
                catch (Exception ex)
                {
                    // A message containing this code sends the user into the password reset flow.
                    // A cancelled sign-in or "access_denied" only clears IsBusy. Every other
                    // exception is logged, shown as an error, and ends with a sign-out. For
                    // example, a non-MSAL exception makes both "as" casts null, so both
                    // comparisons are true and it takes the error branch.
                    if (ex.Message.Contains("AADB2C90118"))
                    {
                        await OnPasswordReset();
                    }
                    else if ((ex as MsalException)?.ErrorCode != MsalError.AuthenticationCanceledError && (ex as MsalException)?.ErrorCode != "access_denied")
                    {
                        Logger.LogException(ex, "ExecuteUserSignInSignUpCommand",
                            typeof(LoginSignupViewModel).ToString(), "");
                        await ShowDialogMessage(_dialogMessages.ErrorLoggingIn);
                        await SignOut();
                    }
                    else
                    {
                        IsBusy = false;
                    }
                }
                finally
                {
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Runs as fire-and-forget: StartNew with an async lambda is not awaited, so the caller
        /// continues at once, and failures inside are only logged. The steps run in order:
        /// schedules, site users, then notifications, and after that site users are fetched and
        /// stored again.
        /// </summary>
        private void PrefetchData()
        {
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    Logger.LogEvent("Calling API to prefetch data", "PrefetchData",
                        typeof(LoginSignupViewModel).ToString());

                    var localMachineCache = BlobCache.LocalMachine;

                    var schedules = await _apiService.GetAllSchedulesForSites();
                    await localMachineCache.InsertObject("Schedules", schedules);
                    localMachineCache = null;
                    schedules = null;

                    localMachineCache = BlobCache.LocalMachine;

                    var siteUsers = await _apiService.GetAllUsersForSites();
                    await localMachineCache.InsertObject("SiteUsers", siteUsers);
                    localMachineCache = null;
                    siteUsers = null;

                    var notifications = await _apiService.GetNotifications();
                    (Application.Current as App).UpdateUnreadNotificationBadges(notifications.Where(x => x.IsRead == false).Count());
                    // Notifications are cached newest first by CreatedOn.
                    await BlobCache.LocalMachine.InsertObject("Notifications", notifications.OrderByDescending(item => item.CreatedOn).ToList());

                    localMachineCache = BlobCache.LocalMachine;

                    siteUsers = await _apiService.GetAllUsersForSites();
                    await localMachineCache.InsertObject("SiteUsers", siteUsers);
                    localMachineCache = null;
                    siteUsers = null;
                    notifications = null;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "PrefetchData",
                        typeof(Views.LoginSignup).ToString(), "");
                }
            });
        }

        /// <summary>
        /// Resets IsBusy, clears and persists the application properties, signs out of the
        /// authentication service, and invalidates every LocalMachine cache entry. Every exception
        /// is swallowed, so this never throws to its callers, including those already inside catch
        /// blocks.
        /// </summary>
        private async Task SignOut()
        {
            try
            {
                IsBusy = false;

                Application.Current.Properties.Clear();
                await Application.Current.SavePropertiesAsync();

                try
                {
                    // A failed auth sign-out is ignored, so the cache is still invalidated.
                    await _authenticationService.SignOutAsync();
                }
                catch
                {
                }

                BlobCache.LocalMachine.InvalidateAll();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the password reset flow with the status bar hidden and discards its result and any
        /// exception. The finally block restores the status bar and clears IsBusy.
        /// </summary>
        private async Task OnPasswordReset()
        {
            try
            {
                DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();
                var userContext = await _authenticationService.ResetPasswordAsync();
            }
            catch
            {
            }
            finally
            {
                DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Subscribes to message center messages and registers for push notifications only when a
        /// cached user with a non-blank Id exists. With no cached user, nothing is registered.
        /// </summary>
        public void RegisterForNotifications()
        {
            try
            {
                try
                {
                    // Wait blocks the calling thread until the cache read finishes. A missing key
                    // or a read error is replaced by an empty User, whose blank Id skips
                    // registration.
                    var user = BlobCache.LocalMachine
                        .GetObject<User>("CurrentUser")
                        .Catch(Observable.Return<User>(new User())).Wait();

                    if (!string.IsNullOrWhiteSpace(user.Id))
                    {
                        (Xamarin.Forms.Application.Current as App).SubscribeToMessageCenterMessages();

                        Logger.LogEvent("Calling dependancy service to register for notifications",
                            "RegisterForNotifications",
                            typeof(Views.MainPage).ToString());

                        DependencyService.Get<INotificationHelper>().RegisterForPushNotifications();

                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "RegisterForNotifications",
                        typeof(App).ToString(), "");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "RegisterForNotifications",
                    typeof(Views.MainPage).ToString(), "");
            }
        }
    }
}
