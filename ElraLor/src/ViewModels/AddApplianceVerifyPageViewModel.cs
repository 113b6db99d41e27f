/*
 * Lets a user identify an appliance by typing its ID and PIN or by scanning a QR code, then asks
 * the API service to check that pair against the current site. Three flags choose which panel the
 * view shows: ManualEntry, CodeScanned and ShowInstructions. The manual-entry command and QR
 * parsing set these flags, and Back resets them. Each of the six commands runs only while the base
 * class's CanNavigate flag is true; it clears the flag on entry and restores it in finally, so
 * taps made while a command is still running are ignored. A verified appliance is stored in
 * Akavache's in-memory cache under "AddApplianceRequest" before moving to the naming or
 * take-ownership page, and the answers to this page's dialogs come back through OnNavigatedTo as a
 * "message" parameter matched by title or detail.
 */
using Acr.UserDialogs;
using Akavache;
using ElraLor.Common.DependancyService;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Navigation;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class AddApplianceVerifyPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Injected dialog definitions; their Title and Detail strings are also what OnNavigatedTo
        /// compares against to work out which dialog a returned answer belongs to.
        /// </summary>
        private Common.Constants.DialogMessages _dialogMessages;
        private IAPIService _apiService;

        private string _ApplianceId;
        public string ApplianceId
        {
            // Upper-cases on every read, so bindings and the API call both see "ab12" as "AB12"
            // while the backing field keeps the typed casing; a null ID stays null through the
            // null-conditional.
            get { return _ApplianceId?.ToUpper(); }
            set { SetProperty(ref _ApplianceId, value); }
        }
        
        private string _Pin;
        public string Pin
        {
            get { return _Pin; }
            set { SetProperty(ref _Pin, value); }
        }

        private bool _CodeScanned;
        public bool CodeScanned
        {
            get { return _CodeScanned; }
            set { SetProperty(ref _CodeScanned, value); }
        }

        private bool _ManualEntry;
        public bool ManualEntry
        {
            get { return _ManualEntry; }
            set { SetProperty(ref _ManualEntry, value); }
        }

        /// <summary>
        /// Starts true so the instructions panel shows first; ExecuteBackCommand reads it to decide
        /// whether Back leaves the flow or just returns to the instructions.
        /// </summary>
        private bool _ShowInstructions = true;

        public bool ShowInstructions
        {
            get { return _ShowInstructions; }
            set { SetProperty(ref _ShowInstructions, value); }
        }

        /// <summary>
        /// Site the appliance is being added to, taken from the "siteId" navigation parameter; it
        /// stays Guid.Empty if that parameter never arrives.
        /// </summary>
        private Guid _SiteId { get; set; }

        /// <summary>
        /// When true, confirming cancel goes back a single page instead of going to the root or
        /// overview.
        /// </summary>
        private bool _FromZoneSettings { get; set; }

        public ICommand BackCommand { get; set; }
        public ICommand ManualEntryCommand { get; set; }
        public ICommand ShowInfocardsCommand { get; set; }
        public ICommand HelpLinkCommand { get; set; }
        public ICommand ScanBarcodeCommand { get; set; }
        public ICommand NextCommand { get; set; }

        public AddApplianceVerifyPageViewModel(INavigationService navigationService,
                                               IAPIService apiService,
                                               Common.Constants.DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            // Commands
            BackCommand = new Command(ExecuteBackCommand); 
            ManualEntryCommand = new Command(ExecuteManualEntryCommand);
            ShowInfocardsCommand = new Command(ExecuteShowInfocardsCommand);
            HelpLinkCommand = new Command(ExecuteHelpLinkCommand);
            ScanBarcodeCommand = new Command(ExecuteScanBarcodeCommand);
            NextCommand = new Command(ExecuteNextCommand);
        }

        /// <summary>
        /// From the instructions panel Back asks the user to confirm cancelling, and the answer is
        /// handled later in OnNavigatedTo; from either entry panel it just returns to the
        /// instructions. ID and PIN are cleared in finally, so both paths start empty.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (ShowInstructions)
                    {
                        await ShowDialogMessage(_dialogMessages.ConfirmCancel);
                    }
                    else
                    {
                        ManualEntry = false;
                        CodeScanned = false;
                        ShowInstructions = true;
                    }
                }
                catch(Exception ex)
                {
                    Logger.LogException(ex,
                                        "ExecuteBackCommand",
                                        typeof(AddApplianceVerifyPageViewModel).ToString());
                }
                finally
                {
                    ApplianceId = string.Empty;
                    Pin = string.Empty;
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The command parameter is cast to an Entry so focus, and with it the keyboard, lands on
        /// the ID field. The flags and cleared fields are set before the cast, so they stay set
        /// even when the cast throws and is logged.
        /// </summary>
        private void ExecuteManualEntryCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    ManualEntry = true;
                    CodeScanned = false;
                    ShowInstructions = false;
                    ApplianceId = string.Empty;
                    Pin = string.Empty;
                    
                    Entry entry = (Entry)obj;
                    entry.Focus();                    
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex,
                                        "ExecuteManualEntryCommand",
                                        typeof(AddApplianceVerifyPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Validates the fields, checks connectivity, calls the verification API and branches on
        /// its result code. If the device has no internet access, the whole branch is skipped and
        /// no dialog is shown.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // ID is checked before PIN, so when both are empty only the missing-ID message
                    // appears.
                    if(string.IsNullOrWhiteSpace(ApplianceId))
                    {
                        await ShowDialogMessage(_dialogMessages.Add_NoID, true);
                    }
                    else if (string.IsNullOrWhiteSpace(Pin))
                    {
                        await ShowDialogMessage(_dialogMessages.Add_NoPin, true);
                    }
                    else
                    {
                        try
                        {
                            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                            {
                                // The loading dialog is disposed at the end of the using block,
                                // which hides it, including when the API call throws and control
                                // jumps to the catch below.
                                using (IProgressDialog progressDialog = _dialogs.Loading(ElraLor.Resx.LanguageResources.Verifying, null, null, true, MaskType.Black))
                                {
                                    Logger.LogEvent("Calling API to get appliance verification result",
                                                    "ExecuteNextCommand",
                                                    typeof(AddApplianceVerifyPageViewModel).ToString());

                                    // Input is normalised before sending: an ID of " ab12 " goes
                                    // out as "AB12", while the PIN is trimmed but keeps its
                                    // casing.
                                    VerifyOrAddDirectApplianceResult verifyDirectApplianceResult = await _apiService.VerifyApplianceIdAndCode(ApplianceId.Trim().ToUpper(), Pin.Trim(), _SiteId);

                                    Logger.LogEvent(string.Format("API returned verification result: {0}", verifyDirectApplianceResult.ResultCode),
                                                    "ExecuteNextCommand",
                                                    typeof(AddApplianceVerifyPageViewModel).ToString());

                                    // ResultCode is a plain int compared against cast enum
                                    // members, so any value not listed falls to the default
                                    // branch.
                                    switch (verifyDirectApplianceResult.ResultCode)
                                    {
                                        case (int)Common.Constants.ApplianceValidationResultCodes.Invalid:
                                            await ShowDialogMessage(_dialogMessages.AddAppliance_InvaidApplianceID, true);
                                            break;
                                        case (int)Common.Constants.ApplianceValidationResultCodes.Valid:
                                            // The verified appliance details are cached first so
                                            // the naming page, opened with "loadFromCache" set to
                                            // true, has them when it loads.
                                            await BlobCache.InMemory.InsertObject("AddApplianceRequest", new AddApplianceRequest()
                                            {
                                                Id = verifyDirectApplianceResult.DirectAppliance.Id,
                                                SecurityCode = verifyDirectApplianceResult.DirectAppliance.SecurityCode,
                                                ProductModelName = verifyDirectApplianceResult.DirectAppliance.ProductModelName,
                                                BLEIdentifier = verifyDirectApplianceResult.DirectAppliance.BLEIdentifier,
                                                SiteId = _SiteId
                                            });
                                            var param = new NavigationParameters();
                                            param.Add("loadFromCache", true);
                                            await NavigationService.NavigateAsync("AddApplianceName", param);
                                            break;
                                        case (int)Common.Constants.ApplianceValidationResultCodes.LinkedToAZoneInCurrentSite:
                                            await ShowDialogMessage(_dialogMessages.AddAppliance_ApplianceAreadyInDifferentZone, true);
                                            break;
                                        case (int)Common.Constants.ApplianceValidationResultCodes.LinkedToAZoneInOneOfUsersOtherSites:
                                            await ShowDialogMessage(_dialogMessages.AddAppliance_ApplianceAreadyToDifferentSite, true);
                                            break;
                                        case (int)Common.Constants.ApplianceValidationResultCodes.LinkedToAnotherUsersSite:
                                            // Same cached request as the valid case, but flagged
                                            // to take ownership from the current primary user, and
                                            // the take-ownership page is passed the site ID
                                            // directly.
                                            await BlobCache.InMemory.InsertObject("AddApplianceRequest", new AddApplianceRequest()
                                            {
                                                Id = verifyDirectApplianceResult.DirectAppliance.Id,
                                                SecurityCode = verifyDirectApplianceResult.DirectAppliance.SecurityCode,
                                                ProductModelName = verifyDirectApplianceResult.DirectAppliance.ProductModelName,
                                                BLEIdentifier = verifyDirectApplianceResult.DirectAppliance.BLEIdentifier,
                                                SiteId = _SiteId,
                                                TakeOwnershipFromCurrentPrimaryUser = true
                                            });

                                            var param2 = new NavigationParameters();
                                            param2.Add("siteId", _SiteId);
                                            await NavigationService.NavigateAsync("AddApplianceTakeOwnership", param2);
                                            break;
                                        default:
                                            await ShowDialogMessage(_dialogMessages.AddAppliance_ErrorOccurredAddingAppliance, true);
                                            // Logs the unexpected code with the ID after the user
                                            // has dismissed the generic error dialog.
                                            Logger.LogEvent(string.Format("Error adding appliance: ID: {0}.  Result from API {1}", ApplianceId, verifyDirectApplianceResult.ResultCode),
                                                            "ExecuteNextCommand",
                                                            typeof(AddApplianceVerifyPageViewModel).ToString());
                                            break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure in the connectivity check, API call, caching or
                            // navigation goes to the base HandleError with the generic
                            // add-appliance error message.
                            HandleError(ex,
                                        "ExecuteNextCommand",
                                        typeof(AddApplianceVerifyPageViewModel).ToString(),
                                        _dialogMessages.AddAppliance_ErrorOccurredAddingAppliance);
                        }
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the same info-card list that OnNavigatedTo shows automatically on a user's first
        /// visit.
        /// </summary>
        private async void ExecuteShowInfocardsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters();
                    param.Add("cardsList", Common.Constants.InfoCardLists.AddZoneApplianceInfoCards);

                    await NavigationService.NavigateAsync("InfoCardPage", param);
                }
                catch(Exception ex)
                {
                    Logger.LogException(ex,
                                        "ExecuteShowInfocardsCommand",
                                        typeof(AddApplianceVerifyPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteHelpLinkCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Opens the help page through the platform; a failure to open it is only
                    // logged.
                    Device.OpenUri(new Uri("https://help.example/faq/"));
                }
                catch(Exception ex)
                {
                    Logger.LogException(ex,
                                        "ExecuteHelpLinkCommand",
                                        typeof(AddApplianceVerifyPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the scanner only when camera permission is granted; otherwise it shows a dialog
        /// whose Button2 answer opens app settings in OnNavigatedTo. A scanned value is read back
        /// from a "qr_code" parameter when navigation returns here.
        /// </summary>
        private async void ExecuteScanBarcodeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    PermissionStatus status = await Common.Utils.Permissions.CheckPermissions(Permission.Camera);
                    if (status != PermissionStatus.Granted)
                    {
                        await ShowDialogMessage(_dialogMessages.PleaseEnableCameraPermissions);
                    }                    
                    else
                    {
                        await NavigationService.NavigateAsync("ScanQRCodePage");
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Expects "ID,PIN": "AB12 , 3456" splits and trims to ["AB12","3456"]. With no comma only
        /// the ID is set and any existing PIN is kept, and extra fields are ignored. An empty code
        /// still yields one empty element, so the scanned panel shows with an empty ID. A null code
        /// throws, is logged, and leaves the flags unchanged.
        /// </summary>
        private void ParseQRCode(string code)
        {
            try
            {
                string[] values = code.Split(',')
                              .Select(sValue => sValue.Trim())
                              .ToArray<string>();

                ApplianceId = values[0];
                if (values.Length > 1)
                {
                    Pin = values[1];
                }

                CodeScanned = true;
                ManualEntry = false;
                ShowInstructions = false;
            }
            catch(Exception ex)
            {
                Logger.LogException(ex,
                                    "ParseQRCode",
                                    typeof(AddApplianceVerifyPageViewModel).ToString());
            }
        }

        /// <summary>
        /// The preference key includes the current user ID, so each user has their own flag, and
        /// the default of true means a first visit counts as cards still to show. While that is the
        /// case, CanNavigate is set false so commands are ignored while OnNavigatedTo opens the
        /// cards.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            if (Preferences.Get(String.Format("ShowApplianceInfoCards{0}", App.CurrentUserId), true))
            {
                CanNavigate = false;
            }
            else
            {
                CanNavigate = true;
            }

            // The navigation parameters are read only when present, so an absent key keeps the
            // value from earlier in this view model's life.
            if (parameters.ContainsKey("fromZoneSettings"))
            {
                _FromZoneSettings = parameters.GetValue<bool>("fromZoneSettings");
            }

            if (parameters.ContainsKey("siteId"))
            {
                _SiteId = parameters.GetValue<Guid>("siteId");
            }

        }

        /// <summary>
        /// Runs in order: apply a scanned code, show first-visit info cards, then act on any
        /// returned dialog answer. An exception at any step skips the rest and is logged.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("qr_code"))
                {
                    string code = parameters.GetValue<string>("qr_code");
                    ParseQRCode(code);
                }

                // The flag is cleared only after the navigation call returns, so if it throws, the
                // catch skips the Set and the cards are offered again next visit.
                if (Preferences.Get(String.Format("ShowApplianceInfoCards{0}", App.CurrentUserId), true))
                {
                    var param = new NavigationParameters();
                    param.Add("cardsList", Common.Constants.InfoCardLists.AddZoneApplianceInfoCards);

                    await NavigationService.NavigateAsync("InfoCardPage", param);

                    // after the first time we dont want to show cards again
                    Preferences.Set(String.Format("ShowApplianceInfoCards{0}", App.CurrentUserId), false);
                }

                if (parameters.ContainsKey("message"))
                {
                    DialogMessage dialogMessage = parameters.GetValue<DialogMessage>("message");
                    string strResult = dialogMessage.Result;                    

                    // user responded to alert about cancel
                    if (dialogMessage.Title == _dialogMessages.ConfirmCancel.Title)
                    {
                        switch (strResult)
                        {                                
                            case "Button1":
                                break;

                            case "Button2":
                                try
                                {
                                    CanNavigate = false;
                                    //delete the cache itam 
                                    await Akavache.BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();

                                    if (_FromZoneSettings)
                                    {
                                        await NavigationService.GoBackAsync();
                                    }
                                    else
                                    {
                                        // The queued work runs after this method has moved on, so
                                        // the finally below has already restored CanNavigate and
                                        // this try/catch does not cover exceptions thrown inside
                                        // the lambda.
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {                                                                                     
                                            await GoBackToRootOrOverview(_SiteId);                                                                                 
                                        });
                                    }
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }                                                                                             
                                break;
                        }

                    }

                    //user responded to alert about can't add appliance
                    if (dialogMessage.Detail == _dialogMessages.AddAppliance_ApplianceAreadyInDifferentZone.Detail)
                    {
                        switch (strResult)
                        {
                            case "Button1":
                                //delete the cache itam 
                                await Akavache.BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();
                                Device.BeginInvokeOnMainThread(async () =>
                                {                                    
                                    await GoBackToRootOrOverview(_SiteId);                                     
                                });
                                break;
                        }
                    }

                    //user responded to alert about can't add appliance since it is registered to a different site
                    if (dialogMessage.Detail == _dialogMessages.AddAppliance_ApplianceAreadyToDifferentSite.Detail)
                    {
                        // Button1 clears ID and PIN so another appliance can be entered; Button2
                        // leaves the entered values in place.
                        switch (strResult)
                        {
                            case "Button1":                                
                                ApplianceId = string.Empty;
                                Pin = string.Empty;
                                break;

                            case "Button2":                                
                                break;
                        }
                    }

                    //user responded to alert about permissions asking if they want to go to customer service
                    if (dialogMessage.Title == _dialogMessages.PleaseEnableCameraPermissions.Title)
                    {
                        switch (strResult)
                        {
                            case "Button1":
                                break;
                            case "Button2":
                                CrossPermissions.Current.OpenAppSettings();
                                break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, 
                                    "OnNavigatedTo", 
                                    typeof(AddApplianceVerifyPageViewModel).ToString());
            }            
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Hides the keyboard when leaving, so one opened by the ID or PIN entries does not
            // stay over the next page.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
    }
}
