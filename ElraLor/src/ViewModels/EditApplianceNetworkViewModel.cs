/*
 * Backs the page where the user edits the Wi‑Fi, proxy and static IP settings sent to an appliance
 * over Bluetooth. OnNavigatingTo may restore an ApplianceNetworkSettings object from the Akavache
 * in-memory cache, and OnNavigatedTo waits for that load before refreshing the summary labels and
 * handling values returned by other pages: a chosen SSID, a dialog reply, a Wi‑Fi password or a
 * connection result. Next validates the settings, caches them under one shared key and opens the
 * password dialog. The password result caches them again and opens the connecting dialog, whose
 * result either closes the Bluetooth link and goes back or shows an error dialog. Each command
 * runs only while CanNavigate is true and clears it until done, so overlapping taps are dropped.
 */
using ElraLor.BLE;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Model;
using Prism.Navigation;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// View model for the appliance network editor; it keeps one ApplianceNetworkSettings instance
    /// that the page binds to and that is written to and read from the in-memory cache.
    /// </summary>
    public class EditApplianceNetworkViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts as an empty settings object so bindings and UpdateStaticProxyDisplay have
        /// something to read; it is replaced only when a cached copy is loaded in OnNavigatingTo.
        /// </summary>
        private ApplianceNetworkSettings _ApplianceNetworkSettings = new ApplianceNetworkSettings();
        /// <summary>
        /// The defaults match what UpdateStaticProxyDisplay shows when every proxy and static IP
        /// field is blank, so the labels read the same before and after the first refresh.
        /// </summary>
        private string _ProxyLabelText = Resx.LanguageResources.None;
        private string _StaticIPLabelText = Resx.LanguageResources.Auto;
        private bool _IsProxyVisible = false;
        private ElraLor.Common.Constants.DialogMessages _dialogMessages;
        private bool _IsStaticIPVisible = false;
        /// <summary>
        /// Handshake between the two navigation callbacks: OnNavigatingTo swaps in an unfinished
        /// task and OnNavigatedTo awaits it. The completed initial value keeps OnNavigatedTo from
        /// blocking when OnNavigatingTo did not run first.
        /// </summary>
        private Task _cacheLoadTask = Task.FromResult(true);
        public ICommand HelpCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        public ICommand ExpandSectionCommand { get; set; }
        /// <summary>
        /// Supplied by the view and invoked when the Proxy section title is tapped; left null, the
        /// tap only refreshes the labels.
        /// </summary>
        public Action ProxyTitleTappedAction { get; set; }
        public Action StaticIPTitleTappedAction { get; set; }

        public ApplianceNetworkSettings ApplianceNetworkSettings { get => _ApplianceNetworkSettings; set => SetProperty(ref _ApplianceNetworkSettings, value); }
        public string ProxyLabelText { get => _ProxyLabelText; set => SetProperty(ref _ProxyLabelText, value); }
        public string StaticIPLabelText { get => _StaticIPLabelText; set => SetProperty(ref _StaticIPLabelText, value); }
        public bool IsProxyVisible { get => _IsProxyVisible; set => SetProperty(ref _IsProxyVisible, value); }
        public bool IsStaticIPVisible { get => _IsStaticIPVisible; set => SetProperty(ref _IsStaticIPVisible, value); }

        public EditApplianceNetworkViewModel(INavigationService navigationService,
                                             DialogMessages dialogMessages)
          : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            HelpCommand = new Command(ExecuteHelpCommand);
            NextCommand = new Command(ExecuteNextCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
            BackCommand = new Command(ExecuteBackCommand);
            ExpandSectionCommand = new Command(ExecuteExpandSectionCommand);

        }

        /// <summary>
        /// Optionally restores the settings cached under "ApplianceBLENetworkSettings" when the
        /// caller passes loadFromCache = true; a missing key or false leaves the current settings
        /// untouched.
        /// </summary>
        public async override void OnNavigatingTo(INavigationParameters parameters)
        {
            var cacheLoadCompletion = new TaskCompletionSource<bool>();
            // The task is replaced before the first await, so an OnNavigatedTo that starts while
            // the cache read is pending waits for this load instead of seeing the old completed
            // task.
            _cacheLoadTask = cacheLoadCompletion.Task;
            try
            {
                if (parameters.ContainsKey("loadFromCache"))
                {
                    if (parameters.GetValue<bool>("loadFromCache"))
                    {
                        var applianceNetworkSettings = await Akavache.BlobCache.InMemory.GetObject<ApplianceNetworkSettings>("ApplianceBLENetworkSettings");
                        ApplianceNetworkSettings = applianceNetworkSettings;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", typeof(EditApplianceNetworkViewModel).ToString());
            }
            finally
            {
                // Completing in finally means OnNavigatedTo is released even when the cache read
                // throws, for example when nothing is stored under the key; it then proceeds with
                // the existing settings.
                cacheLoadCompletion.TrySetResult(true);
            }
        }

        /// <summary>
        /// Handles results passed back to this page. The blocks are independent and run in order,
        /// so one parameter set holding several keys triggers each matching step in turn.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // Waiting here ensures the labels and the SSID below are applied to the cached
                // settings object and not to one that is about to be replaced.
                await _cacheLoadTask;

                UpdateStaticProxyDisplay();

                if (parameters.ContainsKey("wifiSSID"))
                {
                    var networkName = parameters.GetValue<string>("wifiSSID");
                    // The SSID is written after the cache load, so a newly chosen network
                    // overrides the cached one.
                    ApplianceNetworkSettings.SSID = networkName;
                }

                if (parameters.ContainsKey("message"))
                {
                    // Cleared while the dialog reply is handled so commands fired during the
                    // resulting navigation are ignored; finally restores it even if navigation
                    // fails.
                    CanNavigate = false;
                    try
                    {
                        var message = parameters.GetValue<DialogMessage>("message");
                        var dialogResult = message.Result;

                        if (message.Title == _dialogMessages.ConfirmCancel.Title)
                        {
                            switch (message.Result)
                            {
                                // Button1 on the cancel confirmation dismisses the dialog and
                                // keeps the user on this page.
                                case "Button1":
                                    break;
                                case "Button2":
                                    // Button2 confirms cancelling: open Bluetooth connections are
                                    // closed before going back with goBack = true for the previous
                                    // page.
                                    await CloseActiveBleConnectionsIfAny(true);
                                    var param = new NavigationParameters();
                                    param.Add("goBack", true);
                                    await NavigationService.GoBackAsync(param);
                                    break;
                            }
                        }

                        if (message.Title == _dialogMessages.BLECantConnectToAppliance.Title)
                        {
                            switch (message.Result)
                            {
                                case "Button1":
                                    // Button1 is the only handled reply to the connection error
                                    // dialog and returns to the previous page without parameters.
                                    await NavigationService.GoBackAsync();
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        CanNavigate = true;
                    }
                }

                if (parameters.ContainsKey("wifiPassword"))
                {
                    CanNavigate = false;
                    try
                    {
                        var wifiPassword = parameters.GetValue<string>("wifiPassword");
                        // The password is kept on the settings object and the whole object is
                        // cached, under the same key OnNavigatingTo reads, before the connecting
                        // dialog opens.
                        ApplianceNetworkSettings.WifiPassword = wifiPassword;

                        await Akavache.BlobCache.InMemory.InsertObject("ApplianceBLENetworkSettings", ApplianceNetworkSettings);

                        var param = new NavigationParameters();
                        // BLEWriteCharacteristics selects the kind of work the connecting dialog
                        // performs; its outcome comes back here as the connectionResult parameter.
                        param.Add("connectToApplianceDialogType", ConnectToApplianceDialogType.BLEWriteCharacteristics);

                        await NavigationService.NavigateAsync("DialogConnectingToAppliance", param);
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
                        var connectToApplianceResult = parameters.GetValue<ConnectToApplianceResult>("connectionResult");

                        // Only ConnectionSucceeded closes the Bluetooth link and goes back; any
                        // other result shows the BLECantConnectToAppliance dialog, whose reply
                        // returns through the message block above.
                        if (connectToApplianceResult == ConnectToApplianceResult.ConnectionSucceeded)
                        {
                            await CloseActiveBleConnectionsIfAny(true);
                            var param = new NavigationParameters();
                            param.Add("goBack", true);
                            await NavigationService.GoBackAsync(param);

                        }
                        else
                        {
                            await ShowDialogMessage(_dialogMessages.BLECantConnectToAppliance, true);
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
                Logger.LogException(ex, "OnNavigatedTo", typeof(EditApplianceNetworkViewModel).ToString());
            }
        }

        /// <summary>
        /// The appliance counts as online while its Bluetooth link to the phone is up. The page
        /// rechecks this on every phone connectivity change; the answer is only logged.
        /// </summary>
        public bool IsApplianceOnline()
        {
            bool isOnline = false;
            try
            {
                // A null TargetBLEDevice makes the comparison null == Connected, which is false,
                // so a missing device reports offline instead of throwing.
                isOnline = BLECache.TargetBLEDevice?.State == BLEDeviceState.Connected;
                Logger.LogEvent("Appliance online: " + isOnline, nameof(IsApplianceOnline), typeof(EditApplianceNetworkViewModel).ToString());
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(IsApplianceOnline), typeof(EditApplianceNetworkViewModel).ToString());
            }
            return isOnline;
        }

        /// <summary>
        /// Goes back with closeBLEConnection = true for the page it returns to; the CanNavigate
        /// check drops repeated taps until navigation ends.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters();
                    param.Add("closeBLEConnection", true);
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteBackCommand", typeof(EditApplianceNetworkViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteHelpCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters();
                    // Opens the info card page with the card list for this editor.
                    param.Add("cardsList", InfoCardLists.EditApplianceNetworkInfoCards);
                    
                    await NavigationService.NavigateAsync("InfoCardPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteHelpCommand", typeof(EditApplianceNetworkViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The command parameter names the tapped section. A null parameter throws on ToString and
        /// is logged; an unknown name only refreshes the labels.
        /// </summary>
        private async void ExecuteExpandSectionCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (obj.ToString() == "SSID")
                    {
                        var param = new NavigationParameters();
                        param.Add("returnSelectedNetworkToPreviousPage", true);
                        // Opens the network list asking it to hand the chosen network back;
                        // OnNavigatedTo reads a wifiSSID parameter into the settings.
                        await NavigationService.NavigateAsync("WifiList", param);
                    }
                    else if (obj.ToString() == "Proxy")
                    {
                        ProxyTitleTappedAction?.Invoke();
                    }
                    else if (obj.ToString() == "StaticIP")
                    {
                        StaticIPTitleTappedAction?.Invoke();
                    }
                    // Runs after every branch so the Proxy and StaticIP summary labels reflect
                    // whatever the expanded sections changed.
                    UpdateStaticProxyDisplay();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteExpandSectionCommand", typeof(EditApplianceNetworkViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Summarises the optional sections for the collapsed headers. StaticIP shows Auto only
        /// when all five static fields are null or whitespace; for example, an empty StaticIP with
        /// DnsServer1 set still shows the StaticIP label.
        /// </summary>
        private void UpdateStaticProxyDisplay()
        {
            StaticIPLabelText = !(!string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIP) ||
                                            !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIPGateway) ||
                                            !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIPSubnet) ||
                                            !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.DnsServer1) ||
                                            !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.DnsServer2)) ? Resx.LanguageResources.Auto : Resx.LanguageResources.StaticIP;
            // Proxy shows None only when address, port, username and password are all blank; any
            // one filled in shows ManualProxy.
            ProxyLabelText = !(!string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyAddress) ||
                                         !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyPort) ||
                                         !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyUsername) ||
                                         !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyPassword)) ? Resx.LanguageResources.None : Resx.LanguageResources.ManualProxy;
        }

        /// <summary>
        /// Saves and moves on only when ValidateFields passes; otherwise the page stays and the
        /// validation state on the settings object is left for the view.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (ValidateFields())
                    {

                        // Caching before the password dialog opens keeps the edits under the
                        // shared key while the user is on the dialog page.
                        await Akavache.BlobCache.InMemory.InsertObject("ApplianceBLENetworkSettings", ApplianceNetworkSettings);
                        await NavigationService.NavigateAsync("DialogWifiPasswordInput");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteNextCommand", typeof(EditApplianceNetworkViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Returns true only when the SSID check and all seven expander checks pass.
        /// </summary>
        private bool ValidateFields()
        {
            bool ssidResult = false;
            bool validateExpanderResults = false;

            // ValidateProperty("SSID") runs only when the SSID is null or empty; any non-empty
            // SSID counts as valid without that call.
            if (string.IsNullOrEmpty(ApplianceNetworkSettings.SSID))
            {
                ssidResult = ApplianceNetworkSettings.ValidateProperty("SSID");
            }
            else
            {
                ssidResult = true;
            }

            // The && chain short-circuits, so properties after the first failing one are not
            // validated on this pass; for example, a failing ProxyPort skips every static IP
            // check.
            validateExpanderResults = (ApplianceNetworkSettings.ValidateProperty("ProxyAddress") &&
                                        ApplianceNetworkSettings.ValidateProperty("ProxyPort") &&
                                        ApplianceNetworkSettings.ValidateProperty("StaticIP") &&
                                        ApplianceNetworkSettings.ValidateProperty("StaticIPGateway") &&
                                        ApplianceNetworkSettings.ValidateProperty("StaticIPSubnet") &&
                                        ApplianceNetworkSettings.ValidateProperty("DnsServer1") &&
                                        ApplianceNetworkSettings.ValidateProperty("DnsServer2"));

            return ssidResult && validateExpanderResults;
        }

        /// <summary>
        /// Shows the cancel confirmation; the user's choice returns to OnNavigatedTo as the message
        /// parameter and is handled there.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await ShowDialogMessage(_dialogMessages.ConfirmCancel, false);
                }
                catch(Exception ex)
                {
                    Logger.LogException(ex, "ExecuteCloseCommand", typeof(EditApplianceNetworkViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
