/*
 * Base view model for the app's Prism pages. It exposes busy, navigation and environment-overlay
 * state for binding, subscribes to a MessagingCenter message when constructed, and drops that
 * subscription in Destroy. It also offers shared helpers: tearing down BLE connections held in a
 * static cache, and returning to the main sites tab after preloading icons and clearing popup and
 * modal stacks. Other helpers rewrite cached appliance connection flags from a command response,
 * show dialog pages and toasts, and route exceptions by type to sign-out, navigation or a dialog.
 * Derived view models override the navigation and lifecycle hooks and should call the base
 * versions to keep the infoCardLink redirect and the unsubscribe.
 */
using Acr.UserDialogs;
using ElraLor.Model;
using ElraLor.BLE;
using ElraLor.Common.Utils;
using Prism.AppModel;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Akavache;
using ElraLor.Resx;
using ElraLor.Common.Constants;
using Xamarin.Essentials;
using FFImageLoading;
using FFImageLoading.Transformations;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// Implementing INavigationAware, IDestructible and IApplicationLifecycleAware lets Prism call
    /// the navigation, teardown and sleep/resume hooks below on every derived view model.
    /// </summary>
    public class BaseViewModel : BindableBase, INavigationAware, IDestructible, IApplicationLifecycleAware
    {
        /// <summary>
        /// Taken from the UserDialogs singleton in the constructor rather than injected, so every
        /// view model shares the same dialog service.
        /// </summary>
        protected IUserDialogs _dialogs;
        protected INavigationService NavigationService { get; set; }
        private bool _isBusy;

        // Flag for if the VM is subscribed to any messages from the UI
        private bool _subscribedToMessages = false;

        // Can Page be Navigated Away from
        private bool _CanNavigate = true;

        /// <summary>
        /// Starts empty, and nothing in this class assigns it, so it shows nothing unless a derived
        /// class or binding sets it.
        /// </summary>
        private string _Environment = string.Empty;

        /// <summary>
        /// Current system environment display
        /// </summary>
        public string Environment
        {
            get => _Environment;
            set => SetProperty(ref _Environment, value);
        }

        /// <summary>
        /// Stays false until the first ShowHideEnvironment message arrives, at which point
        /// ShowHideEnvironmentOverlay loads it from preferences.
        /// </summary>
        private bool _EnvironmentVisible = false;
        public bool EnvironmentVisible
        {
            get => _EnvironmentVisible;
            set => SetProperty(ref _EnvironmentVisible, value);
        }

        /// <summary>
        /// SetProperty raises PropertyChanged only when the value actually changes, so setting the
        /// same value twice notifies bindings once.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public bool CanNavigate
        {
            get => _CanNavigate;
            set => SetProperty(ref _CanNavigate, value);
        }

        /// <summary>
        /// GetType returns the runtime type, so the log entry names the derived view model being
        /// created, not BaseViewModel.
        /// </summary>
        public BaseViewModel(INavigationService navigationService)
        {
            Logger.LogEvent($"Page created: {GetType().ToString()}", "Page Load Event", nameof(BaseViewModel));

            NavigationService = navigationService;
            _dialogs = Acr.UserDialogs.UserDialogs.Instance;

            // Subscribing here means every view model holds a MessagingCenter subscription from
            // birth; it stays registered until Destroy runs the matching unsubscribe.
            SubscribeToMessageCenterMessages();
        }

        #region Handling Message Center Messages - for showing/hiding environment

        private void SubscribeToMessageCenterMessages()
        {
            try
            {
                // The flag makes repeated calls no-ops, so the handler is never registered twice
                // for the same view model.
                if (!_subscribedToMessages)
                {
                    // The subscription is keyed by the message type plus the ShowHideEnvironment
                    // name, and the unsubscribe call must use the same pair to remove it.
                    MessagingCenter.Subscribe<ShowHideEnvironmentMessage>(this, MessageCenterTypes.ShowHideEnvironment, ShowHideEnvironmentOverlay);
                    _subscribedToMessages = true;
                }
            }
            catch
            {
            }
        }

        private void UnsubscribeFromMessageCenterMessages()
        {
            try
            {
                // Only unsubscribes when a subscription was recorded, then clears the flag so a
                // later subscribe call can register again.
                if (_subscribedToMessages)
                {
                    MessagingCenter.Unsubscribe<ShowHideEnvironmentMessage>(this, MessageCenterTypes.ShowHideEnvironment);
                    _subscribedToMessages = false;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The message contents are ignored; visibility always comes from the stored preference,
        /// which defaults to true when the key has never been written.
        /// </summary>
        private void ShowHideEnvironmentOverlay(ShowHideEnvironmentMessage sender)
        {
            try
            {
                EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, "ShowHideEnvironmentOverlay", typeof(BaseViewModel).ToString());
            }
        }

        #endregion

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatingFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// When the incoming parameters carry infoCardLink, the page immediately navigates on to
        /// that address. The navigation is queued on the main thread and not awaited, so this
        /// method returns before it happens and its errors are not caught here.
        /// </summary>
        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("infoCardLink"))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var pageToGoTo = parameters.GetValue<string>("infoCardLink");

                    await NavigationService.NavigateAsync(pageToGoTo);
                });
            }
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Overrides must call the base method, or the MessagingCenter subscription made in the
        /// constructor is left registered.
        /// </summary>
        public virtual void Destroy()
        {
            // Unsub from any MessageCenter messages
            UnsubscribeFromMessageCenterMessages();
        }

        /// <summary>
        /// Pops every modal page without animation; it is used by GoBackToRootOrOverview, before
        /// navigation on iOS and after it on Android.
        /// </summary>
        private async Task ClearModalStack()
        {
            try
            {
                // Clear Modal stack
                var navigation = Application.Current?.MainPage?.Navigation;
                if (navigation != null)
                {
                    // Each pass pops the top modal page without animation, once for every modal
                    // page present when clearing starts.
                    for (var i = navigation.ModalStack.Count; i > 0; i--)
                    {
                        await Application.Current?.MainPage?.Navigation?.PopModalAsync(false);
                    }
                }
            }
            catch (IndexOutOfRangeException)
            {
                // This is expected if there are no modal pages in the stack
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, "ClearModalStack", typeof(BaseViewModel).ToString());
            }
        }

        /// <summary>
        /// Disconnects each named device on the shared BLE adapter, then resets the cached target
        /// device, its pin and the in-memory network settings. Each device has its own try block,
        /// so one failed disconnect is logged and the rest are still attempted. The connected
        /// devices are copied into a list first, so the loop works on a snapshot taken before any
        /// disconnect.
        /// </summary>
        public async Task CloseActiveBleConnectionsIfAny(bool clearAdapter = false)
        {
            try
            {
                var activeConnections = BLECache.BLEAdapter;
                var activeDevices = activeConnections?.ConnectedDevices?.Select(x => x).ToList();

                if (activeDevices != null)
                {
                    foreach (var activeDevice in activeDevices)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(activeDevice.Name)) //It is possible for the device name to be blank if it was cached etc.
                            {
                                await activeConnections.DisconnectDeviceAsync(activeDevice);
                            }
                        }
                        catch (Exception exception)
                        {
                            Logger.LogException(exception, "CloseActiveBleConnectionsIfAny", typeof(BaseViewModel).ToString());
                        }
                    }
                }

                // Only when asked is the shared adapter itself discarded; by default it is kept
                // for reuse and just emptied of connections.
                if (clearAdapter)
                {
                    BLECache.BLEAdapter = null;
                }

                // This reset runs even when there was no adapter or no connected device, so
                // callers can use the method to clear BLE state unconditionally.
                BLECache.TargetBLEDevice = null;
                BLECache.TargetBLEDevicePin = string.Empty;
                // Removes the BLE network settings cached under this key, so they are not served
                // again for the next device.
                await BlobCache.InMemory.InvalidateObject<ApplianceNetworkSettings>("ApplianceBLENetworkSettings");
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, "CloseActiveBleConnectionsIfAny", typeof(BaseViewModel).ToString());
            }
        }

        /// <summary>
        /// Common go back action for the settings and commands pages
        /// </summary>
        protected async Task GoBackToRootOrOverview(Guid siteIdToSelect = new Guid(), bool showApplianceList = false, bool showLoading = true)
        {
            // The default siteIdToSelect is new Guid(), which equals Guid.Empty, so a plain call
            // navigates without selecting any site.
            try
            {
                NavigationParameters param = null;

                if (siteIdToSelect != Guid.Empty)
                {
                    // If the "Sites" entry is missing or unreadable, Catch substitutes an empty
                    // list, so no site is found and param stays null.
                    var sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>()));

                    if (sites != null)
                    {
                        var desiredSite = sites.FirstOrDefault(x => x.Id == siteIdToSelect);

                        // Only a found site with a non-empty Id becomes the "selectedSite"
                        // parameter; for example, an id absent from the cached list leaves param
                        // null and the sites tab opens with no selection.
                        if (desiredSite != null && desiredSite.Id != Guid.Empty)
                        {
                            param = new NavigationParameters();
                            param.Add("selectedSite", desiredSite);
                        }
                    }
                }

                //Only show loading if there are pages in the navigation stack, i.e. they have logged in
                if (Application.Current?.MainPage?.Navigation?.NavigationStack?.Count > 0)
                {
                    // The loading dialog is created with show set from showLoading and is
                    // dismissed when the using block ends, including after an exception in the
                    // awaited steps.
                    using (_dialogs.Loading(LanguageResources.Loading, show: showLoading))
                    {
                        try
                        {
                            //Preload tinted svgs
                            var circleTempSize = ImageService.Instance?.LoadCompiledResource("temp_circle");
                            // The tint is added before Preload, so the circle image is loaded with
                            // the tint transformation applied rather than in its plain form.
                            circleTempSize.Transformations.Add(new TintTransformation
                            {
                                EnableSolidColor = true,
                                HexColor = "#FFFDFDFD"
                            });

                            circleTempSize?.Preload();

                            ImageService.Instance?.LoadCompiledResource("ic_schedule_white")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_eco_white")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_comfort_white")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_away_white")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_away_solid")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_schedule_solid")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_comfort_solid")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_eco_solid")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_away_solid")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_small_away")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_small_eco")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_small_comfort")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_small_off")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_small_away")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_small_normal")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_small_override")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_hub_status_ok")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_hub_status_issue")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_hub_status_off")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_back_white")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_add_dots_white")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_small_temp_white")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_small_time")?.Preload();
                            ImageService.Instance?.LoadCompiledResource("ic_small_dots")?.Preload();
                        }
                        catch (Exception exception)
                        {
                            // A preload failure is only logged; the navigation steps below still
                            // run.
                            Logger.LogException(exception, "Error preloading images", typeof(BaseViewModel).ToString());
                        }

                        // The 250 ms pause comes before the popup stack is cleared; the second
                        // pause at the end keeps the loading dialog up briefly after navigating.
                        await Task.Delay(250);
                        await NavigationService.ClearPopupStackAsync();

                        //This is a quick fix for iOS. NavigationService.NavigateAsync doesn't clear the modal stack if there is
                        //one, and doesn't execute this._navigationService.GoBackAsync() in the popups.
                        //The fix for Android did not work so needed a separate fix for iOS
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            await ClearModalStack();
                        }

                        // The leading "/" makes this an absolute Prism navigation, which replaces
                        // the navigation stack with NavigationPage/MainPage and opens the
                        // SitesPage tab, passing the selected site when one was found.
                        await NavigationService.NavigateAsync($"/NavigationPage/MainPage?selectedTab=SitesPage", param);

                        //This is a quick fix to help clear the modal stack when using Android
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            await ClearModalStack();
                        }

                        //Finally wait a little after so it doesn't flash the dashboard up first.
                        await Task.Delay(250);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, "GoBackToRootOrOverview", typeof(BaseViewModel).ToString());
            }
        }

        /// <summary>
        /// Reads the zones cached for the response's site, sets each appliance's IsConnected from
        /// the command results, writes the whole list back and returns it. For example, with
        /// results for A (ok) and B (IsException), A becomes connected while B and an appliance C
        /// with no result become disconnected. With filterByZoneId, only the appliances of that
        /// zone are updated; if no zone matches, nothing changes but the list is still rewritten.
        /// </summary>
        protected async Task<List<DirectZone>> UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(DirectApplianceCommandResponse commandResponse, bool filterByZoneId = false, Guid zoneId = new Guid())
        {
            var cachedZones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{commandResponse.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

            if (cachedZones != null)
            {
                var allAppliancesInSite = new List<DirectAppliance>();

                if (filterByZoneId)
                {
                    var zone = cachedZones.FirstOrDefault(x => x.Id == zoneId);
                    // Zone objects come from cachedZones, so changing their appliances here
                    // changes the list that is written back below.
                    allAppliancesInSite = zone?.DirectAppliances ?? new List<DirectAppliance>();
                }
                else
                {
                    allAppliancesInSite = cachedZones
                        .SelectMany(x => x.DirectAppliances)
                        .ToList();
                }

                foreach (var appliance in allAppliancesInSite)
                {
                    try
                    {
                        // An appliance counts as connected only if the response has a result for
                        // its Id and that result is not an exception.
                        var commandResult = commandResponse.DirectApplianceCommandResults.FirstOrDefault(x => x.ApplianceId == appliance.Id);
                        if (commandResult != null && !commandResult.IsException)
                        {
                            appliance.IsConnected = true;
                        }
                        else
                        {
                            appliance.IsConnected = false;
                        }
                    }
                    catch
                    {
                        // Any failure while looking up the result, such as an unusable results
                        // collection, marks that appliance as disconnected instead of stopping the
                        // loop.
                        appliance.IsConnected = false;
                    }
                }

                // The full zone list is saved, including zones not touched when filtering, so the
                // cache keeps every zone of the site.
                await BlobCache.LocalMachine.InsertObject($"Zones{commandResponse.SiteId}", cachedZones);
            }

            // Returns the same list instance that was saved, or the empty list substituted when
            // the cache read failed.
            return cachedZones;
        }

        /// <summary>
        /// Opens the dialog page as a navigation, passing the message as "messageToDisplay".
        /// addRetryButton shows a copy of the message with a second "Try again" button.
        /// </summary>
        protected async Task ShowDialogMessage(DialogMessage message, bool withImage = true, bool addRetryButton = false)
        {
            if (addRetryButton)
            {
                // After Clone the retry settings are set on the object it returns; the variable is
                // reassigned and the caller's argument is not the one changed.
                message = message.Clone();
                message.Button2Visible = true;
                message.Button2Text = LanguageResources.TryAgainUppercase;
            }

            // The target dialog page reads the message from the "messageToDisplay" parameter, so
            // the key must match what that page expects.
            var param = new NavigationParameters { { "messageToDisplay", message } };

            if (withImage)
            {
                await NavigationService.NavigateAsync("DialogMessageWithImage", param);
            }
            else
            {
                await NavigationService.NavigateAsync("DialogMessageNoImage", param);
            }
        }

        /// <summary>
        /// Routes an exception by type, checking in order and acting on the first match:
        /// TokenFetchException signs the user out, NoAccessException and
        /// ItemNoLongerExistsException return to the sites tab, and anything else is logged with an
        /// optional dialog. All UI work is queued on the main thread and not awaited, so the method
        /// returns before any navigation or dialog happens, and the outer catch swallows any
        /// failure.
        /// </summary>
        public void HandleError(Exception ex, string method, string page, DialogMessage message = null, Guid siteIdToReturnTo = new Guid())
        {
            try
            {
                // At this point we may have an exception, however it is possible to get to this point
                // and the value be null too!
                // Thus we need to check for nulls
                if (ex != null)
                {
                    if (ex is TokenFetchException)
                    {
                        Logger.LogEvent("User session has expired - returning to login page", $"HandleError - {method}", page);

                        // User is logged out - return them to the login page
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                // Sign-out is skipped when the navigation stack is empty, meaning
                                // no page has been pushed yet, so a session expiry before then
                                // only produces the log entry.
                                if (Application.Current?.MainPage?.Navigation?.NavigationStack?.Count > 0)
                                {
                                    // Show the toast first since the sign out user method fires off observables, and could
                                    // end up displaying this toast after the login page is displayed.
                                    ShowToastMessage(LanguageResources.SessionExpiredDetail, 5000, "ic_danger");
                                    var app = Application.Current as App;
                                    await app.SignOutUser();
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.LogException(e, $"HandleError - {method}", page);
                            }
                        });
                    }
                    else if (ex is NoAccessException)
                    {
                        Logger.LogEvent("User access to site removed - returning to sites list", $"HandleError - {method}", page);

                        // Although it should do, retrieving sites shouldn't fail since the token is still valid
                        // but if it does then just take the user to Login page. Not ideal...
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                ShowToastMessage(LanguageResources.SiteAccessRemoved, 5000, "ic_danger");
                                // Called with no site id, so the sites tab opens with nothing
                                // selected after the user loses access.
                                await GoBackToRootOrOverview();
                            }
                            catch (Exception e)
                            {
                                Logger.LogException(e, $"HandleError - {method}", page);
                            }
                        });
                    }
                    else if (ex is ItemNoLongerExistsException)
                    {
                        Logger.LogEvent("Item no longer exists - returning to sites list", $"HandleError - {method}", page);

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                // Passing siteIdToReturnTo lets the sites tab reopen with that
                                // site selected when it is still in the cached list; an empty Guid
                                // selects nothing.
                                await GoBackToRootOrOverview(siteIdToReturnTo);
                            }
                            catch (Exception e)
                            {
                                Logger.LogException(e, $"HandleError - {method}", page);
                            }
                        });
                    }
                    else
                    {
                        // With no message the error is only logged and the user sees nothing.
                        if (message != null)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await ShowDialogMessage(message);
                            });
                        }

                        // For any other exceptions, just log them, they shouldn't get here.
                        Logger.LogException(ex, $"HandleError - {method}", page);
                    }
                }
                else
                {
                    Logger.LogEvent("Exception was thrown but value was NULL", $"HandleError - {method}", page);
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds a toast shown at the top with the given icon and duration; the default 5000
        /// matches the value HandleError passes. The work is queued on the main thread, so the
        /// caller returns at once, and the 500 ms delay only holds the queued lambda, not the
        /// caller. Errors while showing the toast are swallowed.
        /// </summary>
        protected void ShowToastMessage(string message, int duration = 5000, string icon = "ic_danger")
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var config = new ToastConfig(message);
                    config.SetDuration(duration);
                    config.SetPosition(ToastPosition.Top);
                    config.SetIcon(icon);
                    _dialogs.Toast(config);
                    await Task.Delay(500);
                }
                catch { }
            });
        }

        /// <summary>
        /// OnResume and OnSleep are empty hooks that Prism calls on app lifecycle changes; derived
        /// view models override them as needed.
        /// </summary>
        public virtual void OnResume()
        {
        }

        public virtual void OnSleep()
        {
        }
    }
}
