/*
 * Drives the advanced network step of adding an appliance. It holds an ApplianceNetworkSettings
 * object (SSID, static IP, DNS, proxy) and an AddApplianceRequest, and it moves the flow forward
 * from the results that other pages pass back. OnNavigatingTo can restore the request from
 * Akavache's in-memory cache. ExecuteNextCommand validates the settings, caches them under
 * "ApplianceBLENetworkSettings" and opens the Wi-Fi password dialog. When the page is returned to
 * with "wifiPassword", "connectionResult" or "message", OnNavigatedTo re-caches the settings or
 * navigates onward. The inherited CanNavigate flag is cleared while a command or result handler
 * runs, so a second tap during that time is ignored.
 */
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using System;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class AddApplianceAdvancedViewModel : BaseViewModel
    {
        /// <summary>
        /// Dialog definitions whose Title is compared with a returned DialogMessage to tell which
        /// dialog answered.
        /// </summary>
        DialogMessages _dialogMessages;

        /// <summary>
        /// Starts as an empty request and is replaced when the page is opened with loadFromCache.
        /// Its SiteId picks the destination when the flow is cancelled.
        /// </summary>
        AddApplianceRequest _AddApplianceRequest = new AddApplianceRequest();
        public ICommand HelpCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand ExpandSectionCommand { get; set; }

        /// <summary>
        /// ExpandSectionCommand runs these for the "Proxy" and "StaticIP" sections. If one is
        /// unassigned, the tap only refreshes the summary labels.
        /// </summary>
        public Action ProxyTitleTappedAction { get; set; }
        public Action StaticIPTitleTappedAction { get; set; }

        public AddApplianceRequest AddApplianceRequest
        {
            get => _AddApplianceRequest;
            set => SetProperty(ref _AddApplianceRequest, value);
        }

        bool _IsProxyVisible = false;
        public bool IsProxyVisible
        {
            get => _IsProxyVisible;
            set => SetProperty(ref _IsProxyVisible, value);
        }

        bool _IsStaticIPVisible = false;
        public bool IsStaticIPVisible
        {
            get => _IsStaticIPVisible;
            set => SetProperty(ref _IsStaticIPVisible, value);
        }

        ApplianceNetworkSettings _ApplianceNetworkSettings = new ApplianceNetworkSettings();
        public ApplianceNetworkSettings ApplianceNetworkSettings
        {
            get => _ApplianceNetworkSettings;
            set => SetProperty(ref _ApplianceNetworkSettings, value);
        }

        /// <summary>
        /// These initial texts are the ones UpdateStaticProxyDisplay produces for empty settings,
        /// so the labels are right before the first refresh.
        /// </summary>
        string _ProxyLabelText = LanguageResources.None;
        public string ProxyLabelText
        {
            get => _ProxyLabelText;
            set => SetProperty(ref _ProxyLabelText, value);
        }

        string _StaticIPLabelText = LanguageResources.Auto;
        public string StaticIPLabelText
        {
            get => _StaticIPLabelText;
            set => SetProperty(ref _StaticIPLabelText, value);
        }

        /// <summary>
        /// When true, ValidateFields also checks an empty SSID instead of accepting it.
        /// </summary>
        bool _AllowSSIDEntry = false;

        public bool AllowSSIDEntry
        {
            get => _AllowSSIDEntry;
            set => SetProperty(ref _AllowSSIDEntry, value);
        }

        public AddApplianceAdvancedViewModel(INavigationService navigationService,
                                             DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            HelpCommand = new Command(ExecuteHelpCommand);
            NextCommand = new Command(ExecuteNextCommand);
            BackCommand = new Command(ExecuteBackCommand);
            ExpandSectionCommand = new Command(ExecuteExpandSectionCommand);
        }

        /// <summary>
        /// The request is replaced only when "loadFromCache" is present and true. Any failure, such
        /// as a missing cache entry, is logged and the previous request is kept.
        /// </summary>
        public async override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("loadFromCache"))
                {
                    if (parameters.GetValue<bool>("loadFromCache"))
                    {
                        var cachedAddApplianceRequest = await BlobCache.InMemory.GetObject<AddApplianceRequest>("AddApplianceRequest");
                        AddApplianceRequest = cachedAddApplianceRequest;
                    }
                }

                if (parameters.ContainsKey("allowSSIDEntry"))
                {
                    AllowSSIDEntry = parameters.GetValue<bool>("allowSSIDEntry");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatingTo), typeof(AddApplianceAdvancedViewModel).ToString());
            }
        }

        /// <summary>
        /// Each result key is checked on its own and in this order, so one navigation carrying
        /// several keys is handled for each of them in turn.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // The summaries are refreshed first so the labels match the current settings when
                // the page reappears.
                UpdateStaticProxyDisplay();

                if (parameters.ContainsKey("wifiSSID"))
                {
                    var wifiSSID = parameters.GetValue<string>("wifiSSID");
                    // The SSID goes into the same settings object that is cached later, so it
                    // travels with the other network values.
                    ApplianceNetworkSettings.SSID = wifiSSID;
                }

                if (parameters.ContainsKey("message"))
                {
                    // Commands are blocked while the dialog answer is handled. The inner finally
                    // restores the flag even if this block throws, and the outer finally does so
                    // again.
                    CanNavigate = false;

                    try
                    {
                        var message = parameters.GetValue<DialogMessage>("message");
                        var result = message.Result;

                        // A returned dialog is recognised by its title. Only Button2 of the cancel
                        // confirmation abandons the flow, and any other answer does nothing here.
                        if (message.Title == _dialogMessages.ConfirmCancel.Title)
                        {
                            switch (message.Result)
                            {
                                case "Button2":
                                    // The BLE close is started but not awaited, so the cache
                                    // clearing and the return to root run without waiting for it.
                                    var closeConnectionsTask = CloseActiveBleConnectionsIfAny(true);
                                    // Removes every cached AddApplianceRequest, so a later
                                    // loadFromCache cannot restore the abandoned request.
                                    await BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();

                                    //NOTE: This line is essential.
                                    //GoBackToRootAsync is causing the app to freeze...
                                    Device.BeginInvokeOnMainThread(async () => await GoBackToRootOrOverview(AddApplianceRequest.SiteId, false, true));
                                    break;
                            }
                        }

                        if (message.Title == _dialogMessages.BLECantConnectToAppliance.Title)
                        {
                            switch (message.Result)
                            {
                                // Button1 of the can't-connect dialog reopens BLE setup in
                                // add-appliance mode.
                                case "Button1":                              
                                    var param = new NavigationParameters();
                                    param.Add("pageType", AddEditApplianceBLEPageType.AddAppliance);
                                    await NavigationService.NavigateAsync("AddEditApplianceBLE", param);
                                    break;
                            } 
                        }
                    }
                    finally
                    {
                        CanNavigate = true;
                    }

                }

                // The password is added to the settings, and the settings are re-cached under the
                // same key ExecuteNextCommand uses. The cached copy is then complete before the
                // connecting dialog opens in BLE-write mode.
                if (parameters.ContainsKey("wifiPassword"))
                {
                    CanNavigate = false;

                    try
                    {
                        var wifiPassword = parameters.GetValue<string>("wifiPassword");
                        ApplianceNetworkSettings.WifiPassword = wifiPassword;

                        await BlobCache.InMemory.InsertObject<ApplianceNetworkSettings>("ApplianceBLENetworkSettings", ApplianceNetworkSettings);

                        var connectParams = new NavigationParameters();
                        connectParams.Add("connectToApplianceDialogType", ConnectToApplianceDialogType.BLEWriteCharacteristics);
                        await NavigationService.NavigateAsync("DialogConnectingToAppliance", connectParams);
                    }
                    finally
                    {
                        CanNavigate = true;
                    }
                }

                if (parameters.ContainsKey("connectionResult"))
                {
                    CanNavigate = false;

                    try
                    {
                        var result = parameters.GetValue<ConnectToApplianceResult>("connectionResult");

                        // On success, BLE connections are closed without awaiting and the zone
                        // page opens modally, told to load from cache. Any other result shows the
                        // can't-connect dialog, whose answer later returns here as "message".
                        if (result == ConnectToApplianceResult.ConnectionSucceeded)
                        {
                            var closeConnectionsTask = CloseActiveBleConnectionsIfAny(true);

                            var param = new NavigationParameters();
                            param.Add("loadFromCache", true);
                            await NavigationService.NavigateAsync("AddApplianceToZone", param, useModalNavigation: true, animated: false);
                        }
                        else
                        {
                            await ShowDialogMessage(_dialogMessages.BLECantConnectToAppliance);
                        }
                    }
                    finally
                    {
                        CanNavigate = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(AddApplianceAdvancedViewModel).ToString());
            }
            finally
            {
                // Whatever path was taken, including a logged exception, commands are re-enabled.
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Opens the advanced LAN help cards. The CanNavigate guard drops repeated taps while
        /// navigation is in progress.
        /// </summary>
        async void ExecuteHelpCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters();
                    param.Add("cardsList", InfoCardLists.HelpAdvancedLanInfoCards);
                    await NavigationService.NavigateAsync("InfoCardPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteHelpCommand), typeof(AddApplianceAdvancedViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The parameter picks the section by its string form: "Proxy" or "StaticIP" runs the
        /// matching callback, and any other value only refreshes the labels. A null parameter
        /// throws on ToString, and that exception is logged.
        /// </summary>
        void ExecuteExpandSectionCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (obj.ToString() == "Proxy")
                    {
                        ProxyTitleTappedAction?.Invoke();
                    }
                    else if (obj.ToString() == "StaticIP")
                    {
                        StaticIPTitleTappedAction?.Invoke();
                    }

                    UpdateStaticProxyDisplay();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteExpandSectionCommand), typeof(AddApplianceAdvancedViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        void UpdateStaticProxyDisplay()
        {
            StaticIPLabelText = (string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIP)
                && string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIPGateway) 
                && string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIPSubnet) 
                && string.IsNullOrWhiteSpace(ApplianceNetworkSettings.DnsServer1) 
                && string.IsNullOrWhiteSpace(ApplianceNetworkSettings.DnsServer2)) 
                ? LanguageResources.Auto : LanguageResources.StaticIP;

            ProxyLabelText = (string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyAddress)
                && string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyPort)
                && string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyUsername)
                && string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyPassword))
                ? LanguageResources.None : LanguageResources.ManualProxy;
        }

        /// <summary>
        /// The settings are cached and the password dialog opens only when ValidateFields passes.
        /// Otherwise the page stays where it is.
        /// </summary>
        async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (ValidateFields())
                    {
                        await BlobCache.InMemory.InsertObject<ApplianceNetworkSettings>("ApplianceBLENetworkSettings", ApplianceNetworkSettings);

                        await NavigationService.NavigateAsync("DialogWifiPasswordInput");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteNextCommand), typeof(AddApplianceAdvancedViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The SSID is checked only when entry is allowed and the SSID is empty. A non-empty SSID,
        /// or one that cannot be entered, counts as valid without a check. The advanced checks are
        /// joined with &amp;&amp;, so they stop at the first failing property. Proxy username and
        /// password are not validated.
        /// </summary>
        bool ValidateFields()
        {
            bool isCandidateSSIDValid = false;
            bool isCandidateAdvancedSettingsValid = false;

            if (AllowSSIDEntry && string.IsNullOrEmpty(ApplianceNetworkSettings.SSID))
            {
                isCandidateSSIDValid = ApplianceNetworkSettings.ValidateProperty("SSID");
            }
            else
            {
                isCandidateSSIDValid = true;
            }


            isCandidateAdvancedSettingsValid = ApplianceNetworkSettings.ValidateProperty("ProxyAddress")
                && ApplianceNetworkSettings.ValidateProperty("ProxyPort")
                && ApplianceNetworkSettings.ValidateProperty("StaticIP")
                && ApplianceNetworkSettings.ValidateProperty("StaticIPGateway")
                && ApplianceNetworkSettings.ValidateProperty("StaticIPSubnet")
                && ApplianceNetworkSettings.ValidateProperty("DnsServer1")
                && ApplianceNetworkSettings.ValidateProperty("DnsServer2");

            return isCandidateSSIDValid && isCandidateAdvancedSettingsValid;
        }

        /// <summary>
        /// Goes back one page. The shared CanNavigate guard keeps this from overlapping another
        /// navigation.
        /// </summary>
        async void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteBackCommand), typeof(AddApplianceAdvancedViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
