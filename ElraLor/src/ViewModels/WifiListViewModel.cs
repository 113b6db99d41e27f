/*
 * Drives a Wi-Fi network picker: it starts a platform scan through IWifiNetworkReceiver, and when
 * a WifiNetworksMessage arrives through MessagingCenter it refills WiFiNetworks. Each navigating
 * command and OnNavigatedTo share the base CanNavigate flag, which blocks overlapping navigation
 * while one step is in progress. ReturnSelectedNetworkToPreviousPage picks one of two flows: hand
 * a chosen SSID back to the calling page, or pair the SSID with a password and send both to an
 * appliance through a connecting dialog. OnNavigatedTo works as a dispatcher: the keys in the
 * returning parameters decide the next step, and only when no known key is present does it
 * subscribe and scan.
 */
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.DependancyService;
using ElraLor.Common.Utils;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    internal class WifiListViewModel : BaseViewModel
    {
        /// <summary>
        /// Injected catalog of dialog definitions. Its BLECantConnectToAppliance entry is used
        /// twice: once to show the failure dialog, and again to recognise that dialog's answer by
        /// its Title.
        /// </summary>
        DialogMessages _dialogMessages;

        private bool _IsWiFiEnabled;
        public bool IsWiFiEnabled
        {
            get => _IsWiFiEnabled;
            set => SetProperty(ref _IsWiFiEnabled, value);
        }

        private string _Subtitle;
        public string Subtitle
        {
            get => _Subtitle;
            set => SetProperty(ref _Subtitle, value);
        }

        private string _SubtitleColor;
        public string SubtitleColor
        {
            get => _SubtitleColor;
            set => SetProperty(ref _SubtitleColor, value);
        }

        private bool _IsRefreshing;
        public bool IsRefreshing
        {
            get => _IsRefreshing;
            set => SetProperty(ref _IsRefreshing, value);
        }
        /// <summary>
        /// Guards against a second MessagingCenter subscription, because SubscribeToMessages runs
        /// from both OnNavigatedTo and the refresh command.
        /// </summary>
        private bool _IsRegisteredForEvents = false;

        public bool IsRegisteredForEvents
        {
            get => _IsRegisteredForEvents;
            set => SetProperty(ref _IsRegisteredForEvents, value);
        }

        public ICommand BackCommand { get; set; }
        public ICommand RefreshCommand { get; set; }
        public ICommand OpenContextCommand { get; set; }
        public ICommand OpenWiFiSettingsCommand { get; set; }
        public ICommand NetworkSelectedCommand { get; set; }
        public ICommand SkipToManualEnterCommand { get; set; }

        private ObservableCollection<WifiInformation> _WiFiNetworks;
        public ObservableCollection<WifiInformation> WiFiNetworks
        {
            get => _WiFiNetworks;
            set => SetProperty(ref _WiFiNetworks, value);
        }

        /// <summary>
        /// Holds the network chosen by a tap or a context menu, so its SSID is still available
        /// after a dialog returns to OnNavigatedTo.
        /// </summary>
        private WifiInformation _SelectedNetwork;
        public WifiInformation SelectedNetwork
        {
            get => _SelectedNetwork;
            set => SetProperty(ref _SelectedNetwork, value);
        }

        /// <summary>
        /// Set only from the incoming "returnSelectedNetworkToPreviousPage" parameter. It decides
        /// whether a chosen SSID goes back to the caller or on to the appliance setup flow.
        /// </summary>
        private bool _ReturnSelectedNetworkToPreviousPage;
        public bool ReturnSelectedNetworkToPreviousPage
        {
            get => _ReturnSelectedNetworkToPreviousPage;
            set => SetProperty(ref _ReturnSelectedNetworkToPreviousPage, value);
        }

        private bool _ShowSettingsLink;
        public bool ShowSettingsLink
        {
            get => _ShowSettingsLink;
            set => SetProperty(ref _ShowSettingsLink, value);
        }

        /// <summary>
        /// UpdateSubtitle is called here so the subtitle and Wi-Fi state are set before the first
        /// scan.
        /// </summary>
        public WifiListViewModel(INavigationService navigationService, DialogMessages dialogMessages) : base (navigationService)
        {
            _dialogMessages = dialogMessages;
            BackCommand = new Command(ExecuteBackCommand);
            OpenWiFiSettingsCommand = new Command(ExecuteOpenWiFiSettingsCommand);
            OpenContextCommand = new Command(ExecuteOpenContextCommand);
            RefreshCommand = new Command(ExecuteRefreshCommand);
            NetworkSelectedCommand = new Command(ExecuteNetworkSelectedCommand);
            SkipToManualEnterCommand = new Command(ExecuteSkipToManualEnterCommand);
            UpdateSubtitle();
        }

        /// <summary>
        /// The settings call is synchronous, so CanNavigate only blocks re-entry while the call
        /// itself runs.
        /// </summary>
        private void ExecuteOpenWiFiSettingsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    DependencyService.Get<IWifiNetworkReceiver>().OpenWiFiSettings();
                }
                catch(Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenWiFiSettingsCommand), typeof(WifiListViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// In return mode the back navigation carries no parameters (param stays null). Otherwise
        /// the previous page receives closeBLEConnection = true.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = null;
                    if (!ReturnSelectedNetworkToPreviousPage)
                    {
                        param = new NavigationParameters()
                        {
                            { "closeBLEConnection", true }
                        };
                    }
                    await NavigationService.GoBackAsync(param);
                }
                catch(Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteBackCommand), typeof(WifiListViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// obj is the tapped list item. If it is not a WifiInformation, the cast yields null,
        /// SelectedNetwork.WifiSsid throws, and the exception is logged by the catch below.
        /// </summary>
        private async void ExecuteNetworkSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    SelectedNetwork = obj as WifiInformation;

                    if (ReturnSelectedNetworkToPreviousPage)
                    {
                        NavigationParameters param = new NavigationParameters()
                        {
                            { "wifiSSID", SelectedNetwork.WifiSsid }
                        };

                        await NavigationService.GoBackAsync(param);
                    }
                    else
                    {
                        // The password dialog later returns "wifiPassword" to OnNavigatedTo, which
                        // pairs it with the SelectedNetwork stored above.
                        await NavigationService.NavigateAsync("DialogWifiPasswordInput");
                    }

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteNetworkSelectedCommand), typeof(WifiListViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Stores the long-pressed item so that the choice the context dialog sends back
        /// ("contextItemSelected") can be applied to it in OnNavigatedTo.
        /// </summary>
        private async void ExecuteOpenContextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    SelectedNetwork = obj as WifiInformation;
                    await NavigationService.NavigateAsync("DialogWifiContext");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenContextCommand), typeof(WifiListViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteSkipToManualEnterCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // In return mode the SSID typed into the manual dialog can come back as
                    // "wifiSSID" and is forwarded by OnNavigatedTo. Otherwise the advanced setup
                    // page opens with SSID entry allowed.
                    if (ReturnSelectedNetworkToPreviousPage)
                    {
                        await NavigationService.NavigateAsync("DialogWifiSSIDInput");
                    }
                    else
                    {
                        NavigationParameters param = new NavigationParameters()
                        {
                            { "loadFromCache", true },
                            { "allowSSIDEntry", true }
                        };
                        await NavigationService.NavigateAsync("AddApplianceAdvanced", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSkipToManualEnterCommand), typeof(WifiListViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// CanNavigate is held false while the incoming parameters are handled and is restored in
        /// finally. Because the branches form an else-if chain, only the first matching key is
        /// acted on: if both "wifiSSID" and "wifiPassword" are present, only the SSID is forwarded.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                IsRefreshing = false;
                CanNavigate = false;

                // Checked on its own, outside the chain. When a dialog returns without this key,
                // the mode set on first arrival is kept.
                if (parameters.ContainsKey("returnSelectedNetworkToPreviousPage"))
                {
                    ReturnSelectedNetworkToPreviousPage = parameters.GetValue<bool>("returnSelectedNetworkToPreviousPage");
                }

#region Completing workflow to return selected network to another page
                // A "wifiSSID" result is passed one page further back, which finishes the
                // return-mode workflow without using SelectedNetwork.
                if (parameters.ContainsKey("wifiSSID"))
                {
                    string ssId = parameters.GetValue<string>("wifiSSID");

                    NavigationParameters param = new NavigationParameters()
                    {
                        { "wifiSSID", ssId }
                    };

                    // Just go back, returning the ssId
                    await NavigationService.GoBackAsync(param);
                }

                else if (parameters.ContainsKey("wifiPassword"))
                {
                    // Send the ssid and password to the appliance over BLE
                    string password = parameters.GetValue<string>("wifiPassword");
                    // Relies on SelectedNetwork having been set by a tap or a context menu before
                    // the password dialog opened. If it is null, this line throws, and the
                    // exception is logged by the outer catch.
                    ApplianceNetworkSettings applianceNetworkSettings = new ApplianceNetworkSettings
                    {
                        SSID = SelectedNetwork.WifiSsid,
                        WifiPassword = password
                    };

                    // Cache network settings to pass to next dialog
                    await Akavache.BlobCache.InMemory.InsertObject("ApplianceBLENetworkSettings", applianceNetworkSettings);

                    // BLEWriteCharacteristics tells the connecting dialog to use the settings just
                    // cached under "ApplianceBLENetworkSettings".
                    NavigationParameters connectParams = new NavigationParameters()
                    {
                        { "connectToApplianceDialogType", ConnectToApplianceDialogType.BLEWriteCharacteristics }
                    };

                    await NavigationService.NavigateAsync("DialogConnectingToAppliance", connectParams);
                }               
#endregion                

#region Handling result from connect dialog
                else if (parameters.ContainsKey("connectionResult"))
                {
                    // The connecting dialog reports back through "connectionResult". Only
                    // ConnectionSucceeded continues the setup; any other value shows the failure
                    // dialog.
                    ConnectToApplianceResult connectionResult = parameters.GetValue<ConnectToApplianceResult>("connectionResult");

                    if (connectionResult == ConnectToApplianceResult.ConnectionSucceeded)
                    {
                        // The task is discarded and not awaited, so the page navigation below
                        // starts while the cleanup is still running.
                        _ = CloseActiveBleConnectionsIfAny(true); // Success page will not allow ble connection clean up, do it here (last possible moment)'
                        NavigationParameters nParam = new NavigationParameters()
                        {
                            { "loadFromCache", true }
                        };
                        // Load the advanced setup page
                        await NavigationService.NavigateAsync("AddApplianceToZone", nParam, true, false);
                    }
                    else
                    {
                        // The user's answer to this dialog comes back through the "message" branch
                        // below.
                        await ShowDialogMessage(_dialogMessages.BLECantConnectToAppliance, true);
                    }
                }

                else if (parameters.ContainsKey("message"))
                {
                    DialogMessage message = parameters.GetValue<DialogMessage>("message");
                    string Result = message.Result;

                    // Any dialog may return a "message", so the Title comparison restricts
                    // handling to the BLE connection failure dialog. Only Button1 leads to
                    // navigation, and any other result does nothing.
                    if (message.Title == _dialogMessages.BLECantConnectToAppliance.Title)
                    {
                        switch (message.Result)
                        {
                            // Try again
                            case "Button1":
                                await NavigationService.GoBackAsync();
                                break;
                            default:
                                break;
                        }
                    }
                }
#endregion

                else if (parameters.ContainsKey("contextItemSelected"))
                {
                    string selectedContextItem = parameters.GetValue<string>("contextItemSelected");

                    // "Connect" opens the same password dialog as a tap in the appliance flow.
                    // "AdvancedSettings" opens the advanced page with the selected SSID filled in.
                    // Any other string is ignored.
                    switch (selectedContextItem)
                    {
                        case "Connect":
                            await NavigationService.NavigateAsync("DialogWifiPasswordInput");
                            break;
                        case "AdvancedSettings":
                            NavigationParameters param = new NavigationParameters()
                            {
                                { "loadFromCache", true },
                                { "wifiSSID", SelectedNetwork.WifiSsid }
                            };

                            await NavigationService.NavigateAsync("AddApplianceAdvanced", param);
                            break;
                        default:
                            break;
                    }
                }

                else
                {
                    // No known result key is present, which is the case on a first arrival or a
                    // plain return. The page then subscribes and starts a scan.
                    SubscribeToMessages();
                    await GetNetworks();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(WifiListViewModel).ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Removes the subscription, so no scan results are received while another page is on top.
        /// A later return that carries a result key does not subscribe again; only the refresh
        /// command or a plain arrival does.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            IsRefreshing = false;
            UnsubscribeFromMessages();
        }

        /// <summary>
        /// IsRefreshing serves as a busy flag: a call made while a scan is pending does nothing.
        /// The flag is cleared by UpdateWifiNetworks when results arrive, or below when the scan
        /// cannot start. The exception thrown here is caught and logged in this method, so callers
        /// never see it.
        /// </summary>
        private async Task GetNetworks()
        {
            try
            {
                if (!IsRefreshing)
                {
                    IsRefreshing = true;

                    // For some reason, on IOS if isRefreshing is set back to false before we have attempted a scan the UI 
                    // lets us know it is not going to scan, so delay scanning by a small amount of time
                    if (Device.RuntimePlatform == "iOS")
                        await Task.Delay(1000);

                    // Rereads the Wi-Fi switch state before every scan, so the subtitle follows
                    // changes made in the system settings.
                    UpdateSubtitle();

                    // A true result only means the scan started. The networks arrive later as a
                    // WifiNetworksMessage handled by UpdateWifiNetworks.
                    if (!DependencyService.Get<IWifiNetworkReceiver>().StartWifiNetworkScan())   // Actually start the scan - results will come in
                    {
                        IsRefreshing = false;
                        throw new Exception("Could not start scanning for wifi networks");
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, nameof(GetNetworks), typeof(WifiListViewModel).ToString());
            }
        }

        /// <summary>
        /// On iOS the subtitle is always the iOS text, with the settings link shown, whatever the
        /// switch state. On Android both the text and the colour depend on IsWiFiEnabled.
        /// ShowSettingsLink is only ever set to true, and only on iOS.
        /// </summary>
        private void UpdateSubtitle()
        {
            IsWiFiEnabled = DependencyService.Get<IWifiNetworkReceiver>().IsWiFiSwitchedOn();
            if (Device.RuntimePlatform == "iOS")
            {
                Subtitle = LanguageResources.WiFiIsDisablediOS;
                SubtitleColor = "#FF70717D";
                ShowSettingsLink = true;
            }
            else
            {
                Subtitle = IsWiFiEnabled ? LanguageResources.PleaseSelectAWifiNetworkFromTheList : LanguageResources.WiFiIsDisabledAndroid;
                SubtitleColor = IsWiFiEnabled ? "#FF70717D" : "#FFC81C5D";
            }
        }

        /// <summary>
        /// Unlike the other commands, this one is not gated by CanNavigate. It subscribes again
        /// first, in case OnNavigatedFrom removed the subscription.
        /// </summary>
        public async void ExecuteRefreshCommand(object obj)
        {
            try
            {
                SubscribeToMessages();
                await GetNetworks();
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteRefreshCommand), typeof(WifiListViewModel).ToString());
            }
        }

        #region Messaging
        /// <summary>
        /// MessagingCenter.Subscribe would register the same handler a second time, so the flag
        /// limits it to one registration until UnsubscribeFromMessages clears it.
        /// </summary>
        private void SubscribeToMessages()
        {
            try
            {
                if (!IsRegisteredForEvents)
                {
                    // Network list received
                    MessagingCenter.Subscribe<WifiNetworksMessage>(this, MessageCenterTypes.WifiNetworksMessage, UpdateWifiNetworks);
                    IsRegisteredForEvents = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(SubscribeToMessages), typeof(WifiListViewModel).ToString());
            }
        }

        private void UnsubscribeFromMessages()
        {
            try
            {
                // Called unconditionally; the flag is reset afterwards so that the next
                // SubscribeToMessages registers again.
                MessagingCenter.Unsubscribe<WifiNetworksMessage>(this, MessageCenterTypes.WifiNetworksMessage);
                IsRegisteredForEvents = false;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(UnsubscribeFromMessages), typeof(WifiListViewModel).ToString());
            }
        }

        // Update the network list
        private void UpdateWifiNetworks(WifiNetworksMessage sender)
        {
            try
            {
                if (sender.WifiNetworks != null)
                {
                    // A new collection replaces the old one instead of being changed in place, so
                    // the property setter raises a change notification and the bound list is
                    // rebuilt. A null network list gives an empty collection rather than a null
                    // one.
                    WiFiNetworks = new ObservableCollection<WifiInformation>(sender.WifiNetworks);
                }
                else
                {
                    WiFiNetworks = new ObservableCollection<WifiInformation>();
                }
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, nameof(UpdateWifiNetworks), typeof(WifiListViewModel).ToString());
            }
            finally
            {
                // Runs even when building the list fails, so the refresh indicator stops and
                // GetNetworks can start another scan.
                IsRefreshing = false;
            }
        }
        #endregion
    }
}
