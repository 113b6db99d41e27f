/*
 * Drives a two-step Bluetooth setup screen used either to add an appliance or to change an
 * existing appliance's Wi-Fi connection. OnNavigatingTo reads the site id and page type, and on
 * Android it shows step 0 (location) instead of step 1 (connect) when location services or the
 * location permission are missing. The Next command either advances from step 0 or opens the
 * connecting dialog for step 1. Dialog button results and connection outcomes come back through
 * OnNavigatedTo as "message" or "connectionResult" parameters and are routed to the next page or
 * to an error dialog. The shared CanNavigate flag is cleared while a command or result is being
 * handled and restored in finally blocks, so taps made in the meantime are ignored.
 */
using static ElraLor.BLE.BLECache;
using System.Windows.Input;
using Xamarin.Forms;
using Prism.Navigation;
using ElraLor.Common.Constants;
using System;
using ElraLor.Common.Utils;
using System.Reactive.Linq;
using ElraLor.Model;
using Akavache;
using ElraLor.Common.DependancyService;
using ElraLor.Common;
using ElraLor.Resx;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// Holds the page type, the site id and the step visibility across the navigations to and from
    /// the dialogs this screen opens.
    /// </summary>
    public class AddEditApplianceBLEViewModel : BaseViewModel
    {
        /// <summary>
        /// The injected DialogMessages are used both to show dialogs and, by Title, to recognise
        /// which dialog a returning "message" parameter belongs to.
        /// </summary>
        public AddEditApplianceBLEViewModel(INavigationService navigationService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
        }

        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }

        DialogMessages _dialogMessages;

        string _Title;
        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        /// <summary>
        /// Step 0 starts hidden and step 1 visible, so iOS, and Android with location already
        /// available, open directly on the connect step.
        /// </summary>
        bool _IsStep0Visible;
        public bool IsStep0Visible
        {
            get { return _IsStep0Visible; }
            set { SetProperty(ref _IsStep0Visible, value); }
        }

        /// <summary>
        /// Stays AddAppliance when no "pageType" parameter is passed.
        /// </summary>
        AddEditApplianceBLEPageType _pageType = AddEditApplianceBLEPageType.AddAppliance;

        bool _IsStep1Visible = true;
        public bool IsStep1Visible
        {
            get { return _IsStep1Visible; }
            set { SetProperty(ref _IsStep1Visible, value); }
        }

        /// <summary>
        /// Remains Guid.Empty when no "siteId" parameter arrives; it is only read when a confirmed
        /// cancel in the add flow returns to the root or overview.
        /// </summary>
        Guid _SiteId { get; set; }

        /// <summary>
        /// Because this is async void the caller cannot observe failures, so the whole body sits in
        /// a try that logs any exception.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("siteId"))
                {
                    _SiteId = parameters.GetValue<Guid>("siteId");
                }

                // A "goBack" of true leaves the page at once. If the key is present but false,
                // nothing else runs and the title is never set.
                if (parameters.ContainsKey("goBack"))
                {
                    if (parameters.GetValue<bool>("goBack") == true)
                    {
                        await NavigationService.GoBackAsync();
                    }
                }
                else
                {
                    // The title and the step choice are only set when "pageType" is supplied.
                    if (parameters.ContainsKey("pageType"))
                    {
                        _pageType = parameters.GetValue<AddEditApplianceBLEPageType>("pageType");

                        //step 0 will ask if the user wants to enable location services/coarse/fine location.
                        //location services is required for bt scanning on android. 
                        //if the app cannot turn it on, display a dialog that says please enable location services from outside of this app
                        if (Device.RuntimePlatform == "Android")
                        {
                            var locationService = DependencyService.Get<ILocationService>();
                            var enabled = locationService.IsGlobalLocationServiceEnabled();
                            var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                            var appLocationServicesEnabled = permissionStatus == PermissionStatus.Granted;
                            // Either check failing is enough. For example, location on but
                            // permission denied still shows step 0.
                            if (!enabled || !appLocationServicesEnabled)
                            {
                                IsStep0Visible = true;
                                IsStep1Visible = false;
                            }
                        }

                        if (_pageType == AddEditApplianceBLEPageType.EditAppliance)
                        {
                            Title = LanguageResources.ChangeWiFiConnection;
                        }
                        else
                        {
                            Title = LanguageResources.WiFiSetup;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatingTo), typeof(AddEditApplianceBLEViewModel).ToString());
            }
        }

        /// <summary>
        /// Runs when a dialog or the connecting page navigates back here. The keys are checked
        /// independently, so one parameter set can trigger several of the branches below.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("closeBLEConnection"))
                {
                    if (parameters.GetValue<bool>("closeBLEConnection") == true)
                    {
                        // This is done to ensure we get rid of any outstanding BLE connections.
                        await CloseActiveBleConnectionsIfAny(true);
                    }
                }

                if (parameters.ContainsKey("message"))
                {
                    var message = parameters.GetValue<DialogMessage>("message");
                    var result = message.Result;
                    
                    // Dialogs are told apart only by Title, so two dialog definitions sharing a
                    // title would both match here.
                    if(message.Title == _dialogMessages.AddAppliance_EnableLocationServices.Title)
                    {
                        switch (message.Result)
                        {
                            case "Button1": // 'Yes' -- try to enable
                                break;
                            // Only the 'Later' answer acts here by opening the app's settings
                            // page; 'Yes' does nothing in this method.
                            case "Button2": // 'Later' -- ask to enable via app settings.
                                    CrossPermissions.Current.OpenAppSettings();
                                break;
                        }
                    }

                    // ConfirmCancel is shown by ExecuteCloseCommand; Button2 confirms the cancel
                    // and Button1 leaves the screen as it is.
                    if(message.Title == _dialogMessages.ConfirmCancel.Title)
                    {
                        switch (message.Result)
                        {
                            case "Button2": //yes
                                // Blocks Close and Next while connections are closed and the cache
                                // is cleared.
                                CanNavigate = false;
                                try
                                {
                                    await CloseActiveBleConnectionsIfAny(true);

                                    // This clears out the site data that was cached at the start of the AddAppliance process
                                    await BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();

                                    if (_pageType == AddEditApplianceBLEPageType.AddAppliance)
                                    {
                                        // The add flow's return is posted to the main thread, so
                                        // it can run after the finally below has already set
                                        // CanNavigate back to true.
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await GoBackToRootOrOverview(_SiteId, false, true);
                                        });
                                    }
                                    else
                                    {
                                        await NavigationService.GoBackAsync();
                                    }
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                                break;
                            case "Button1": //no
                                break;
                        }
                    }

                    // If the adapter cannot open its settings, the thrown exception is caught
                    // right away and only logged, so the user gets no further feedback.
                    if (message.Title == _dialogMessages.BLEPleaseEnableBluetooth.Title)
                    {
                        switch (message.Result)
                        {
                            case "Button1": //open settings
                                CanNavigate = false;
                                try
                                {
                                    if (BLEAdapter.CanOpenSettings())
                                    {
                                        BLEAdapter.OpenSettings();
                                    }
                                    else
                                    {
                                        throw new Exception("Cannot open bluetooth settings");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogException(ex, nameof(OnNavigatedTo), typeof(AddEditApplianceBLEViewModel).ToString());
                                }
                                finally { CanNavigate = true; }
                                break;
                        }
                    }
                }

                // Outcome sent back by the DialogConnectingToAppliance page that step 1 opens.
                if (parameters.ContainsKey("connectionResult"))
                {
                    var connectionResult = parameters.GetValue<ConnectToApplianceResult>("connectionResult");

                    // For example, a result outside the five listed cases sets CanNavigate to
                    // false here, and the finally below sets it true again once the error dialog
                    // call has returned.
                    switch (connectionResult)
                    {
                        //This is in the break statement so that the default statement is called before it. 
                        // The default statement disables navigation on click until the dialog is clicked or the back key is pressed.
                        // This break statement allows that dialog to pop and clicking is re-enabled. The dialog does this in ViewAppearing and OnBackButtonPressed for android/winform. 
                        // Not needed for iOS as it doesn't have a back button and the dialog cannot be removed.  
                        case ConnectToApplianceResult.BLEIsNotTurnedOn:
                            break;
                        case ConnectToApplianceResult.BLEScanTimeout:
                            break;
                        case ConnectToApplianceResult.BLEStartScanError:
                            break;
                        case ConnectToApplianceResult.BLEBondingError:
                            break;
                        case ConnectToApplianceResult.ConnectionSucceeded:
                            break;
                        default:
                            CanNavigate = false;
                            break;

                    }

                    try
                    {
                        // On success the add flow goes to WifiList, while the edit flow goes to
                        // EditApplianceNetwork with loadFromCache set to true.
                        switch (connectionResult)
                        {
                            // if connection to the appliance succeeds and the user is adding an appliance, 
                            // retrieve a list of available wifi networks and navigate to the WifiList view/view model
                            case ConnectToApplianceResult.ConnectionSucceeded:
                                if (_pageType == AddEditApplianceBLEPageType.AddAppliance)
                                    await NavigationService.NavigateAsync("WifiList");
                                else
                                {
                                    var navParams = new NavigationParameters
                                    {
                                        { "loadFromCache", true }
                                    };
                                    await NavigationService.NavigateAsync("EditApplianceNetwork", navParams);
                                }
                                break;
                            case ConnectToApplianceResult.BLEIsNotTurnedOn:
                                // The button chosen on this dialog comes back through the
                                // "message" branch above, where Button1 tries to open Bluetooth
                                // settings.
                                await ShowDialogMessage(_dialogMessages.BLEPleaseEnableBluetooth);
                                break;
                            case ConnectToApplianceResult.BLEScanTimeout:
                                await ShowDialogMessage(_dialogMessages.ErrorBLETimeout, true);
                                break;
                            case ConnectToApplianceResult.BLEStartScanError:
                                await ShowDialogMessage(_dialogMessages.ErrorBLEStartScanError, true);
                                break;
                            case ConnectToApplianceResult.BLEBondingError:
                                // A bonding error opens its own error page rather than a dialog
                                // message.
                                await NavigationService.NavigateAsync("DialogApplianceBLEConnectionError");
                                break;
                            default:
                                // Any BLE Errors that reach the BLEHardwareDevice interface will be handled in 
                                // this case - this includes timeouts (not a BLE Adapter State of 'Powered Off'),
                                // ConnectTimeout and non-bonding/connect errors.
                                await ShowDialogMessage(_dialogMessages.ErrorBLE, true);
                                break;
                        }
                    }
                    finally
                    {
                        CanNavigate = true; ;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(AddEditApplianceBLEViewModel).ToString());
            }
        }

        /// <summary>
        /// Shows only the confirmation. The actual teardown happens when the answer comes back into
        /// OnNavigatedTo. A tap is ignored while CanNavigate is false.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate == false) return;
            CanNavigate = false;
            try
            {
                await ShowDialogMessage(_dialogMessages.ConfirmCancel, false);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// The command parameter is compared as text with "Step0" and "Step1", and any other value
        /// does nothing. A null parameter makes ToString throw, which is caught and logged.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate == false) return;
            CanNavigate = false;

            try
            {
                string commandParam = obj.ToString();

                if (commandParam == "Step0")
                {
                    // Only Android needs location before scanning, so only there can the user stay
                    // on step 0.
                    if (Device.RuntimePlatform == "Android")
                    {
                        var locationService = DependencyService.Get<ILocationService>();
                        var enabled = locationService.IsGlobalLocationServiceEnabled();
                        if (enabled == false)
                        {
                            // The screen stays on step 0 after this call, and the user must tap
                            // Next again to have the state checked once more.
                            var enableResult = locationService.EnableLocationService();
                        }
                        else
                        {
                            // With permission granted the screen moves to step 1. Otherwise the
                            // location dialog is shown, and its 'Later' answer opens app settings
                            // in OnNavigatedTo.
                            var permissionCheck = await Permissions.CheckPermissions(Permission.Location);
                            if (permissionCheck == PermissionStatus.Granted)
                            {
                                IsStep0Visible = false;
                                IsStep1Visible = true;
                            }
                            else
                            {
                                await ShowDialogMessage(_dialogMessages.AddAppliance_EnableLocationServices, false);
                            }
                        }
                    }
                    else
                    {
                        // On other platforms step 0 is passed straight away.
                        IsStep0Visible = false;
                        IsStep1Visible = true;
                    }
                    return;
                }
                if (commandParam == "Step1")
                {
                    // Editing asks the connecting dialog to bond and also read, while adding asks
                    // for bonding only.
                    ConnectToApplianceDialogType connectiontype;
                    if (_pageType == AddEditApplianceBLEPageType.EditAppliance)
                    {
                        connectiontype = ConnectToApplianceDialogType.BLEBondAndRead;
                    }
                    else
                    {
                        connectiontype = ConnectToApplianceDialogType.BLEBonding;
                    }

                    var param = new NavigationParameters
                    {
                        {"connectToApplianceDialogType", connectiontype}
                    };

                    await NavigationService.NavigateAsync("DialogConnectingToAppliance", param);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteNextCommand), typeof(AddEditApplianceBLEViewModel).ToString());
            }
            finally
            {
                // Runs on every path, including the early returns above, so the command is never
                // left blocked.
                CanNavigate = true;
            }
        }
    }
}
