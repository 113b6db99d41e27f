/*
 * Boots the app, restores the cached signed-in user and opens either the login page or the main
 * page with a preselected site and zone. Startup preloads images in the background and watches
 * connectivity so a no-internet popup can be shown. A logged-in session subscribes to push-handle
 * and notification messages on start and resume, syncs the unread count and the app-user record,
 * and drops those subscriptions on sleep. Sign-out unregisters push notifications, closes pages
 * and BLE connections, clears stored state and returns to login, with a flag that blocks push
 * re-registration meanwhile. Two static helpers convert times between UTC and the selected site's
 * zone.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Reactive.Linq;

using Newtonsoft.Json;

using Microsoft.Identity.Client;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Syncfusion.Licensing;

using FFImageLoading;
using FFImageLoading.Work;
using FFImageLoading.Transformations;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Prism;
using Prism.Ioc;
using Prism.Plugin.Popups;
using Prism.Unity;
using Prism.Navigation;

using Akavache;


using ElraLor.Configuration;
using ElraLor.Views;
using ElraLor.BLE;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Common.Constants;
using ElraLor.Common.DependancyService;
using ElraLor.Model;
using ElraLor.Resx;
using Logger = ElraLor.Common.Utils.Logger;

namespace ElraLor
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Static so any code can reach it without a reference to the App instance.
        /// </summary>
        public static object ParentActivityOrWindow = null;
        /// <summary>
        /// Windows time zone id read by GetDateTimeForSiteTimeZone and
        /// GetUtcDateTimeForSiteTimeZone; if it can't be mapped or found, both helpers fall back to
        /// a plain conversion.
        /// </summary>
        public static string TimeZoneForSelectedSite = string.Empty;

        /// <summary>
        /// Resolved lazily from the container by the methods that need it, so the first caller pays
        /// the resolve cost.
        /// </summary>
        IAPIService _apiService;
        /// <summary>
        /// Set by LoadConfiguration during RegisterTypes; OnStart resolves it from the container
        /// only if that left it null.
        /// </summary>
        IConfiguration _configuration;
        /// <summary>
        /// Resolved on first sign-out only.
        /// </summary>
        IAuthenticationService _authenticationService;


        /// <summary>
        /// Guards MessagingCenter subscriptions so OnStart and OnResume, which both subscribe,
        /// don't register the same handler twice.
        /// </summary>
        bool _subscribedToMessages = false;
        /// <summary>
        /// True for the whole of SignOutUser; while set, incoming push handles are ignored so a
        /// handle arriving mid sign-out isn't registered again for the departing user.
        /// </summary>
        bool _signingOut = false;
        /// <summary>
        /// Set in OnInitialized from the cached user, which runs before OnStart, and cleared by
        /// SignOutUser; OnStart, OnResume and OnSleep use it to decide whether message
        /// subscriptions and server sync apply.
        /// </summary>
        public bool IsLoggedIn = false;

        /// <summary>
        /// Id of the user restored at startup, or empty when none was cached.
        /// </summary>
        public static string CurrentUserId = string.Empty;

        /// <summary>
        /// Chains to the initializer overload with a null initializer.
        /// </summary>
        public App() : this(null)
        {
        }

        /// <summary>
        /// Platform projects pass their initializer here so their own services join the container.
        /// </summary>
        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        protected override void OnInitialized()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            // InitializeComponent loads the XAML resources before any navigation, and InitalizeApp
            // hooks the connectivity event and starts image preloading.
            InitializeComponent();
            InitalizeApp();

            // The cache name and initialization must come before any BlobCache.LocalMachine read
            // below.
            BlobCache.ApplicationName = "ElraLor";
            BlobCache.EnsureInitialized();
            // Cached dates come back with Unspecified kind; ConvertTimeFromUtc in
            // GetDateTimeForSiteTimeZone treats such values as UTC.
            BlobCache.ForcedDateTimeKind = DateTimeKind.Unspecified;


            // Blocking read; a failed or missing cache entry turns into a fresh User instead of an
            // exception, so startup always gets an object to test.
            User user = BlobCache.LocalMachine
                         .GetObject<User>("CurrentUser")
                         .Catch(Observable.Return(new User()))
                         .Wait();

            // A null or empty Id means nobody is signed in, so the app goes to login and no site
            // preselection happens.
            if (string.IsNullOrEmpty(user.Id))
            {
                IsLoggedIn = false;
                CurrentUserId = string.Empty;

                NavigationService.NavigateAsync("NavigationPage/LoginSignup");
            }
            else
            {
                IsLoggedIn = true;
                CurrentUserId = user.Id;

                // Stays null if no site can be chosen, in which case MainPage opens on the sites
                // tab with no preselection.
                NavigationParameters parameters = null;

                try
                {
                    // Sites, and zones per site, were cached earlier; a failed read yields an
                    // empty list and so no preselection.
                    List<DirectSite> sites = BlobCache.LocalMachine
                                                        .GetObject<List<DirectSite>>("Sites")
                                                        .Catch(Observable.Return(new List<DirectSite>()))
                                                        .Wait();
                    if (sites != null)
                    {
                        // With exactly one site it is always chosen, even if it isn't flagged as
                        // default.
                        if (sites.Count == 1) // only one site, use that
                        {
                            DirectSite selectedSite = sites.First();

                            parameters = new NavigationParameters
                            {
                                { "selectedSite", selectedSite }
                            };


                            // Zones are cached per site under "Zones" followed by the site Id.
                            List<DirectZone> zones = BlobCache.LocalMachine
                                                                .GetObject<List<DirectZone>>($"Zones{selectedSite.Id}")
                                                                .Catch(Observable.Return(new List<DirectZone>()))
                                                                .Wait();

                            // A zone is preselected only when the site has exactly one; with two
                            // or more, only selectedSite is passed and the user picks the zone.
                            if (zones.Count == 1) // only one zone, use that
                            {
                                parameters.Add("selectedZone", zones.First());
                            }

                        }
                        else // check for 'IsDefault' site
                        {
                            // With zero or several sites, the first site flagged IsDefault is
                            // used. Example: three sites with the second flagged default and two
                            // cached zones gives parameters holding only that second site; zero
                            // sites gives null parameters.
                            DirectSite selectedSite = sites.FirstOrDefault(x => x.IsDefault);
                            // A default site with an empty Id is treated as no selection.
                            if (selectedSite != null && selectedSite.Id != Guid.Empty)
                            {
                                parameters = new NavigationParameters
                                {
                                    { "selectedSite", selectedSite }
                                };

                                List<DirectZone> zones = BlobCache.LocalMachine
                                                                    .GetObject<List<DirectZone>>($"Zones{selectedSite.Id}")
                                                                    .Catch(Observable.Return(new List<DirectZone>()))
                                                                    .Wait();

                                if (zones.Count == 1) // only one zone, use that
                                {
                                    parameters.Add("selectedZone", zones.First());
                                }
                            }

                        }
                    }
                }
                catch
                {
                }


                // Any exception in the lookup above is swallowed, so parameters may be null or
                // hold only the site; navigation happens either way.
                NavigationService.NavigateAsync("NavigationPage/MainPage?selectedTab=SitesPage", parameters);
            }

            // Runs the connectivity check once at startup, since the event only fires on later
            // changes.
            ConnectivityChanged(this, null);
        }

        /// <summary>
        /// Shaped as an MSAL logging callback; messages flagged as containing personal data print
        /// in red, and ResetColor restores the console colour for later output.
        /// </summary>
        static void Log(LogLevel level, string message, bool containsPii)
        {
            if (containsPii)
            {
                Console.ForegroundColor = ConsoleColor.Red;
            }
            Console.WriteLine($"MSAL!!!!!! - {level} {message}");
            Console.ResetColor();
        }

        void InitalizeApp()
        {
            // Subscribed once here; the handler itself checks the current network state, so
            // repeated events are harmless.
            Connectivity.ConnectivityChanged += ConnectivityChanged;


            // Preloading runs on a worker task so startup doesn't wait for image decoding; all
            // loads share one try, so the first failure stops the remaining preloads and is only
            // logged.
            Task.Factory.StartNew(() => {
                try
                {
                    ImageService.Instance
                        ?.LoadCompiledResource("temp_circle")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("shades")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("bg_solid")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("logo_login")
                        ?.Preload();

                    // A tinted copy of temp_circle is preloaded in addition to the plain one
                    // above, so both variants are ready when pages ask for them.
                    var tintedTempCircle = ImageService.Instance
                                            ?.LoadCompiledResource("temp_circle");

                    tintedTempCircle.Transformations
                                .Add(new TintTransformation {
                                        EnableSolidColor = true,
                                        HexColor = "#FFFDFDFD"
                                    });
                    tintedTempCircle
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_schedule_white")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_eco_white")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_comfort_white")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_away_white")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_away_solid")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_schedule_solid")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_comfort_solid")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_eco_solid")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_away_solid")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_small_away")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_small_eco")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_small_comfort")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_small_off")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_small_away")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_small_normal")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_small_override")
                        ?.Preload();




                    ImageService.Instance
                        ?.LoadCompiledResource("ic_hub_status_ok")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_hub_status_issue")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_hub_status_off")
                        ?.Preload();


                    ImageService.Instance
                        ?.LoadCompiledResource("ic_back_white")
                        ?.Preload();



                    ImageService.Instance
                        ?.LoadCompiledResource("ic_add_dots_white")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_small_temp_white")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_small_time")
                        ?.Preload();

                    ImageService.Instance
                        ?.LoadCompiledResource("ic_small_dots")
                        ?.Preload();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "Error preloading images", typeof(App).ToString(), "");
                }
            });
        }

        /// <summary>
        /// Called on start and resume when logged in; failures are logged rather than thrown so
        /// lifecycle handlers keep running.
        /// </summary>
        public void SubscribeToMessageCenterMessages()
        {
            try
            {
                if (_subscribedToMessages == false)
                {
                    // A new push-service handle triggers server registration unless a sign-out is
                    // in progress.
                    MessagingCenter.Subscribe<PushNotificationRegistrationMessage, string>(this, MessageCenterTypes.PushNotificationHandleReceivedMessage, async (sender, args) =>
                    {
                        if (!_signingOut)
                            await RegisterTokenWithAzurePushNotificationServices(args);
                    }, null);

                    // Each incoming notification raises the unread badge via NotificationReceived.
                    MessagingCenter.Subscribe<NotificationReceivedMessage>(this, MessageCenterTypes.NotificationReceivedMessage, NotificationReceived, null);
                    _subscribedToMessages = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "SubscribeToMessageCenterMessages", typeof(App).ToString(), "");
            }
        }

        /// <summary>
        /// Adds one to the count stored in Preferences, starting from 0 when none is stored;
        /// example: a stored 4 becomes 5 and is pushed to the badges. CheckForNotificiations later
        /// replaces it with the server count.
        /// </summary>
        void NotificationReceived(Object sender)
        {
            try
            {
                UpdateUnreadNotificationBadges(Preferences.Get("UnreadNotifications", 0) + 1);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "NotificationReceived", typeof(App).ToString(), "");
            }
        }

        /// <summary>
        /// Removes both subscriptions and resets the flag so a later
        /// SubscribeToMessageCenterMessages registers them again.
        /// </summary>
        void UnsubscribeFromMessageCenterMessages()
        {
            try
            {
                if (_subscribedToMessages == true)
                {
                    MessagingCenter.Unsubscribe<NotificationReceivedMessage>(this, MessageCenterTypes.NotificationReceivedMessage);
                    MessagingCenter.Unsubscribe<PushNotificationRegistrationMessage, string>(this, MessageCenterTypes.PushNotificationHandleReceivedMessage);

                    _subscribedToMessages = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "UnsubscribeFromMessageCenterMessages", typeof(App).ToString(), "");
            }
        }

        /// <summary>
        /// Registers the configuration, the services and every page under its navigation name.
        /// Popups go through the popup navigation service.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Runs first so the configuration instance is in the container before the services
            // that may need it are resolved.
            LoadConfiguration(containerRegistry);

            // Popup pages opened by navigation go through this service, which SignOutUser's
            // ClearPopupStackAsync relies on.
            containerRegistry.RegisterPopupNavigationService();

            // Single instances shared by every page and by App's lazy resolves.
            containerRegistry.RegisterSingleton<IClient, Services.Client>();
            containerRegistry.RegisterSingleton<IAPIService, Services.APIService>();
            containerRegistry.RegisterSingleton<IAuthenticationService, Services.AuthenticationService>();

            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<LoginSignup>();
            containerRegistry.RegisterForNavigation<SitesPage>();
            containerRegistry.RegisterForNavigation<SchedulesList>();
            containerRegistry.RegisterForNavigation<SettingsPage>();
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<AddApplianceAdvanced>();
            containerRegistry.RegisterForNavigation<AddApplianceName>();
            containerRegistry.RegisterForNavigation<AddApplianceSuccess>();
            containerRegistry.RegisterForNavigation<AddApplianceTakeOwnership>();
            containerRegistry.RegisterForNavigation<AddApplianceToZone>();
            containerRegistry.RegisterForNavigation<AddApplianceVerifyPage>();
            containerRegistry.RegisterForNavigation<AddEditApplianceBLE>();
            containerRegistry.RegisterForNavigation<AddEditSite>();
            containerRegistry.RegisterForNavigation<AddSchedule>();
            containerRegistry.RegisterForNavigation<AddSiteSuccess>();
            containerRegistry.RegisterForNavigation<AddZone>();
            containerRegistry.RegisterForNavigation<AddZoneAppliance>();
            containerRegistry.RegisterForNavigation<AddZoneSuccess>();
            // CopyScheduleSuccess is bound to SetScheduleSuccessViewModel instead of a view model
            // found by naming convention.
            containerRegistry.RegisterForNavigation<CopyScheduleSuccess, ViewModels.SetScheduleSuccessViewModel>();
            containerRegistry.RegisterForNavigation<DialogAddAppliance>();
            containerRegistry.RegisterForNavigation<DialogApplianceBLEConnectionError>();
            containerRegistry.RegisterForNavigation<DialogApplianceContext>();
            containerRegistry.RegisterForNavigation<DialogConnectingToAppliance>();
            containerRegistry.RegisterForNavigation<DialogCopyToDay>();
            containerRegistry.RegisterForNavigation<DialogDatePicker>();
            containerRegistry.RegisterForNavigation<DialogDeleteUser>();
            containerRegistry.RegisterForNavigation<DialogEmailAddressInput>();
            containerRegistry.RegisterForNavigation<DialogMessageResetDaySchedule>();
            containerRegistry.RegisterForNavigation<DialogMessageTerms>();
            containerRegistry.RegisterForNavigation<DialogMessageWithImage>();
            containerRegistry.RegisterForNavigation<DialogMessageNoImage>();
            containerRegistry.RegisterForNavigation<DialogNotification>();
            containerRegistry.RegisterForNavigation<DialogNotificationOptions>();
            containerRegistry.RegisterForNavigation<DialogOverride>();
            containerRegistry.RegisterForNavigation<DialogOverrideContext>();
            containerRegistry.RegisterForNavigation<DialogSFPicker>();
            containerRegistry.RegisterForNavigation<DialogScheduleContext>();
            containerRegistry.RegisterForNavigation<DialogSchedulePeriodModeAndTime>();
            // Also bound to an explicit view model.
            containerRegistry.RegisterForNavigation<DialogScheduleWeeklyView, ViewModels.DialogScheduleWeeklyViewViewModel>();
            containerRegistry.RegisterForNavigation<DialogTimePicker>();
            containerRegistry.RegisterForNavigation<DialogTransferOwnership>();
            containerRegistry.RegisterForNavigation<DialogWifiContext>();
            containerRegistry.RegisterForNavigation<DialogWifiPasswordInput>();
            containerRegistry.RegisterForNavigation<DialogWifiSSIDInput>();
            containerRegistry.RegisterForNavigation<EditApplianceNetwork>();
            containerRegistry.RegisterForNavigation<InfoCardPage>();
            containerRegistry.RegisterForNavigation<InfoPage>();
            containerRegistry.RegisterForNavigation<MoveApplianceSuccess>();
            containerRegistry.RegisterForNavigation<MoveAppliancesPage>();
            containerRegistry.RegisterForNavigation<NotificationsPage>();
            containerRegistry.RegisterForNavigation<PrivacyAndTermsPage>();
            containerRegistry.RegisterForNavigation<RenameAppliance>();
            containerRegistry.RegisterForNavigation<ScanQRCodePage>();
            containerRegistry.RegisterForNavigation<ScheduleDetailsPage>();
            containerRegistry.RegisterForNavigation<SelectSchedule>();
            containerRegistry.RegisterForNavigation<SelectSite>();
            containerRegistry.RegisterForNavigation<SelectZone>();
            containerRegistry.RegisterForNavigation<SetScheduleSuccess>();
            containerRegistry.RegisterForNavigation<SetZoneTemperaturePage>();
            containerRegistry.RegisterForNavigation<SiteDetailsPage>();
            containerRegistry.RegisterForNavigation<SiteOverviewPage>();
            containerRegistry.RegisterForNavigation<SiteSettingsPage>();
            containerRegistry.RegisterForNavigation<TransferOwnershipPage>();
            containerRegistry.RegisterForNavigation<TransferOwnershipSuccess>();
            containerRegistry.RegisterForNavigation<UsersPage>();
            containerRegistry.RegisterForNavigation<WifiList>();
            containerRegistry.RegisterForNavigation<ZoneOverviewPage>();
            containerRegistry.RegisterForNavigation<ZoneSettingsPage>();
        }

        /// <summary>
        /// Reads config.json embedded in the assembly that defines IConfiguration and registers it
        /// as the IConfiguration instance.
        /// </summary>
        void LoadConfiguration(IContainerRegistry containerRegistry)
        { 
            // Resource names are the default namespace plus folder path plus file name, so moving
            // or renaming the file changes this string.
            Stream contentStream = Assembly.GetAssembly(typeof(IConfiguration)).GetManifestResourceStream("ElraLor.Configuration.config.json");

            // With no resource, or JSON that deserializes to null below, nothing is registered and
            // _configuration stays null.
            if (contentStream == null)
                return;

            using (StreamReader sr = new StreamReader(contentStream))
            {
                string configContent = sr.ReadToEnd();

                Configuration.Configuration config = JsonConvert.DeserializeObject<Configuration.Configuration>(configContent);

                if (config == null)
                    return;

                // Registered as an instance, so every resolve returns this same object.
                containerRegistry.RegisterInstance<IConfiguration>(config);

                // Kept in the field so OnStart can use it without resolving.
                _configuration = config;

                return;
            }
        }

        /// <summary>
        /// Shows the no-internet popup when the device lacks internet access; it never closes the
        /// popup, and args is not read, which lets OnInitialized and OnResume call it with null.
        /// </summary>
        void ConnectivityChanged(object sender, System.EventArgs args)
        {
            try
            {
                bool containsPopNoInternet = false;
                // The modal stack of the current main page; only its top entry is checked.
                var modals = PrismApplicationBase.Current.MainPage?.Navigation?.ModalStack;

                if (modals.Count > 0)
                {
                    // If the top modal is already the no-internet popup, another one isn't pushed;
                    // this stops repeated connectivity events from stacking copies.
                    containsPopNoInternet = modals[modals.Count - 1].GetType() == typeof(PopupNoInternet);
                }

                // Any access level other than Internet, such as constrained or local-only access,
                // counts as offline here.
                if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet && !containsPopNoInternet)
                {
                    PrismApplicationBase.Current.MainPage?.Navigation.PushModalAsync(new PopupNoInternet());
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ConnectivityChanged", typeof(App).ToString(), "");
            }
        }

        /// <summary>
        /// Steps run in a fixed order and each has its own catch, so a failure in one step is
        /// logged and the later steps still run.
        /// </summary>
        public async Task SignOutUser()
        {
            // Set first so push handles arriving during sign-out are ignored by the subscription
            // in SubscribeToMessageCenterMessages.
            _signingOut = true;

            try
            {
                // Must run before the cache is invalidated below, because unregistering reads
                // CurrentUser from the cache and skips the server call when no user Id is found.
                await UnregisterWithAzurePushNotificationServices();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "SignOutUser", typeof(App).ToString(), String.Empty);
            }

            try
            {
                // Modals are popped without animation, then popups are cleared, before navigating
                // to login.
                var modalStack = Xamarin.Forms.Application.Current?.MainPage?.Navigation?.ModalStack;

                if (modalStack != null)
                {
                    for (int i = 0; i < modalStack.Count; i++)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync(false);
                    }
                }

                await NavigationService.ClearPopupStackAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "SignOutUser", typeof(App).ToString(), String.Empty);
            }

            List<IDevice> connectedDevices = null;

            try
            {
                // The adapter and target device live in static BLECache fields that outlast the
                // session unless cleared here.
                var adapter = BLECache.BLEAdapter;

                // ToList takes a snapshot, so disconnecting devices doesn't change the collection
                // being iterated.
                connectedDevices = adapter?.ConnectedDevices.Select(x => x).ToList();


                if (connectedDevices != null)
                {
                    // Each disconnect has its own try, so one failing device doesn't stop the
                    // others from being disconnected.
                    foreach (IDevice device in connectedDevices)
                    {
                        try
                        {
                            // Devices with a null or empty name are left connected.
                            if (!string.IsNullOrEmpty(device.Name))
                            {
                                await adapter.DisconnectDeviceAsync(device);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex, "SignOutUser", typeof(App).ToString(), String.Empty);
                        }
                    }
                }

                // Cleared so the next session starts without a target device or PIN.
                BLECache.BLEAdapter = null;
                BLECache.TargetBLEDevice = null;
                BLECache.TargetBLEDevicePin = string.Empty;

                // Application properties are cleared and saved so nothing from this user remains
                // in persisted properties.
                Xamarin.Forms.Application.Current.Properties.Clear();
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "SignOutUser", typeof(App).ToString(), String.Empty);
            }

            try
            {
                // Resolved lazily; sign-out errors from the service are swallowed so the local
                // cleanup below still runs.
                if (_authenticationService == null)
                    _authenticationService = Container.Resolve<IAuthenticationService>();

                await _authenticationService.SignOutAsync();
            }
            catch
            {

            }

            // Removes every cached entry, including CurrentUser, Sites and the per-site Zones, so
            // the next start goes to login.
            await BlobCache.LocalMachine.InvalidateAll();

            try
            {
                // The leading slash makes this an absolute navigation that replaces the whole page
                // stack with the login page.
                await NavigationService.NavigateAsync("/NavigationPage/LoginSignup");

                UnsubscribeFromMessageCenterMessages();
                IsLoggedIn = false;

                // Resets the stored count, the in-app badge listeners and the platform badge to
                // zero.
                UpdateUnreadNotificationBadges(0);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "SignOutUser", typeof(App).ToString(), String.Empty);
            }

            // Cleared last so push registration is accepted again for the next user.
            _signingOut = false;
        }

        /// <summary>
        /// Registers the push-service handle with the server only when it differs from the stored
        /// one; example: stored "A" and new "A" does nothing, while new "B" registers and stores
        /// "B" and the returned registration id.
        /// </summary>
        async Task RegisterTokenWithAzurePushNotificationServices(string newPnsHandle)
        {
            try
            {
                User currentUser = BlobCache.LocalMachine
                                     .GetObject<User>("CurrentUser")
                                     .Catch(Observable.Return(new User()))
                                     .Wait();

                // A missing or empty user Id skips registration, so handles received while logged
                // out aren't sent.
                if (!String.IsNullOrWhiteSpace(currentUser.Id))
                {
                    if (_apiService == null)
                        _apiService = Container.Resolve<IAPIService>();

                    string registrationId = Preferences.Get("AzureNotificationToken", string.Empty);
                    string pnsHandle = Preferences.Get("pnsHandle", string.Empty);

                    if (pnsHandle != newPnsHandle)
                    {
                        // The previous registration id is passed along with the new handle, and
                        // the returned id replaces it.
                        registrationId = await _apiService.RegisterForNotificationsAndGetRegistrationId(registrationId, newPnsHandle);

                        // Stored only after the call succeeds, so a failed call leaves the old
                        // handle in place and the next handle event retries.
                        Preferences.Set("AzureNotificationToken", registrationId);
                        Preferences.Set("pnsHandle", newPnsHandle);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "RegisterTokenWithAzurePushNotificationServices", typeof(App).ToString(), "");
            }
        }

        /// <summary>
        /// Unregisters on the device first for every caller, then removes the server registration
        /// when a user and a stored registration id exist.
        /// </summary>
        async Task UnregisterWithAzurePushNotificationServices()
        {
            try
            {
                DependencyService.Get<INotificationHelper>().UnregisterForPushNotifications();

                User currentUser = BlobCache.LocalMachine
                                     .GetObject<User>("CurrentUser")
                                     .Catch(Observable.Return(new User()))
                                     .Wait();

                if (!String.IsNullOrWhiteSpace(currentUser.Id))
                {
                    if (_apiService == null)
                        _apiService = Container.Resolve<IAPIService>();

                    string registrationId = Preferences.Get("AzureNotificationToken", string.Empty);

                    if (!string.IsNullOrEmpty(registrationId))
                    {
                        await _apiService.UnregisterFromNotificationsByRegistrationId(registrationId);

                        // Clearing both values makes the next handle after a new login differ from
                        // the stored one, which forces a fresh registration.
                        Preferences.Set("AzureNotificationToken", string.Empty);
                        Preferences.Set("pnsHandle", string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "UnregisterWithAzurePushNotificationServices", typeof(App).ToString(), "");
            }
        }

        /// <summary>
        /// Starts AppCenter analytics and crash reporting with the configured key, applies the
        /// device language, and for a logged-in user subscribes to messages and refreshes
        /// notifications and the app-user record.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            // Falls back to the container when LoadConfiguration didn't keep an instance.
            if (_configuration == null)
                _configuration = Container.Resolve<IConfiguration>();

            AppCenter.Start(_configuration.AppCenterConfig, typeof(Analytics), typeof(Crashes));

            SetLanguage();

            if (IsLoggedIn)

            {
                SubscribeToMessageCenterMessages();
                CheckForNotificiations();
                UpdateAppUser();
            }
        }

        /// <summary>
        /// Subscriptions are dropped while asleep and restored in OnResume; cache flushes write
        /// pending entries to storage while the app is in the background. Errors are swallowed.
        /// </summary>
        protected override void OnSleep()
        {
            base.OnSleep();

            try
            {
                if (IsLoggedIn)
                {
                    UnsubscribeFromMessageCenterMessages();
                }

                BlobCache.LocalMachine.Flush();
                BlobCache.InMemory.Flush();
            }
            catch { }
        }

        /// <summary>
        /// Applies the platform's current culture both to the resource strings and to the thread
        /// locale, so text and locale-aware formatting agree.
        /// </summary>
        private void SetLanguage()
        {
            try
            {
                CultureInfo ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                LanguageResources.Culture = ci; // set the RESX for resource localization
                DependencyService.Get<ILocalize>().SetLocale(ci); // set the Thread for locale-aware methods                
            }
            catch (Exception ex) { Logger.LogException(ex, "SetLanguage", typeof(App).ToString(), ""); }
        }

        /// <summary>
        /// Language and connectivity are checked again because either may have changed while the
        /// app was suspended.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            SetLanguage();

            ConnectivityChanged(this, null);

            if (IsLoggedIn)
            {
                SubscribeToMessageCenterMessages();
                CheckForNotificiations();
                UpdateAppUser();
            }
        }


        /// <summary>
        /// Converts a UTC time to the selected site's local time. The Windows zone id is mapped to
        /// an IANA id using the "001" default territory, then looked up; example: "W. Europe
        /// Standard Time" maps to Europe/Berlin, so 12:00 UTC in January becomes 13:00.
        /// </summary>
        public static DateTime GetDateTimeForSiteTimeZone(DateTime dateTime)
        {
            try
            {
                var timezone = TimeZoneInfo.FindSystemTimeZoneById(TimeZoneConverter.TZConvert.WindowsToIana(TimeZoneForSelectedSite, "001"));
                // Input of Utc or Unspecified kind is read as UTC; a Local kind or an unknown zone
                // throws and the input comes back unchanged.
                var converted = TimeZoneInfo.ConvertTimeFromUtc(dateTime, timezone);

                return converted;
            }
            catch
            {
                return dateTime;
            }
        }

        /// <summary>
        /// Converts a time in the selected site's zone to UTC, using the same id mapping as
        /// GetDateTimeForSiteTimeZone.
        /// </summary>
        public static DateTime GetUtcDateTimeForSiteTimeZone(DateTime dateTime)
        {
            try
            {
                var timezone = TimeZoneInfo.FindSystemTimeZoneById(TimeZoneConverter.TZConvert.WindowsToIana(TimeZoneForSelectedSite, "001"));
                // A Kind that doesn't match the zone, or a zone that can't be found, throws here
                // and lands in the fallback.
                var converted = TimeZoneInfo.ConvertTimeToUtc(dateTime, timezone);

                return converted;
            }
            catch
            {
                // The fallback converts using the device's own zone, treating an Unspecified kind
                // as device-local time.
                return dateTime.ToUniversalTime();
            }
        }

        /// <summary>
        /// Fetches the server's unread count on a background task and feeds it to
        /// UpdateUnreadNotificationBadges; the caller doesn't wait for the result.
        /// </summary>
        public void CheckForNotificiations()
        {
            try
            {
                // Resolved on the calling thread before the background task starts.
                if (_apiService == null)
                    _apiService = Container.Resolve<IAPIService>();

                var t = Task.Factory.StartNew(async () => {
                    try
                    {
                        // Awaited rather than blocking, unlike the startup reads; a failed read
                        // yields a fresh User, which skips the server call.
                        var user = await BlobCache.LocalMachine
                                             .GetObject<User>("CurrentUser")
                                             .Catch(Observable.Return(new User()));

                        if (!string.IsNullOrEmpty(user.Id))
                        {
                            int count = await _apiService.GetUnreadNotificationCount();
                            UpdateUnreadNotificationBadges(count);
                        }
                    }
                    catch (Exception ex)
                    {
                        // NoAccessException and TokenFetchException are left out of logging; every
                        // other failure is logged.
                        if (!(ex is NoAccessException) && !(ex is TokenFetchException))
                        {
                            Logger.LogException(ex, "CheckForNotificiations", typeof(App).ToString(), "");
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "CheckForNotificiations", typeof(App).ToString(), "");
            }
        }

        /// <summary>
        /// Keeps three badge views in step: the stored count that NotificationReceived increments,
        /// MessagingCenter listeners, and the platform badge.
        /// </summary>
        public void UpdateUnreadNotificationBadges(int unreadCount)
        {
            try
            {
                Preferences.Set("UnreadNotifications", unreadCount);

                MessagingCenter.Send(new UnreadNotificationCountMessage
                {
                    UnreadNotifications = unreadCount
                }, MessageCenterTypes.UnreadNotificationCountMessage);

                DependencyService.Get<INotificationHelper>().UpdateNotificationCount(unreadCount);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "UpdateUnreadNotificationBadges", typeof(App).ToString(), "");
            }
        }

        /// <summary>
        /// Sends the app-user record update on a background task when a user is cached, with the
        /// same cache read and failure handling as CheckForNotificiations.
        /// </summary>
        public void UpdateAppUser()
        {
            try
            {
                if (_apiService == null)
                    _apiService = Container.Resolve<IAPIService>();

                var t = Task.Factory.StartNew(async () => {
                    try
                    {
                        var user = await BlobCache.LocalMachine
                                             .GetObject<User>("CurrentUser")
                                             .Catch(Observable.Return(new User()));

                        if (!string.IsNullOrEmpty(user.Id))
                        {
                            await _apiService.AddOrUpdateMobileAppUserRecord();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "UpdateAppUser", typeof(App).ToString(), "");
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "UpdateAppUser", typeof(App).ToString(), "");
            }
        }
    }
}
