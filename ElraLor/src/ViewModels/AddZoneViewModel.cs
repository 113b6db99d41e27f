/*
 * Backs the page that creates a new zone for a site or renames an existing one. Navigation
 * parameters decide the mode: a passed "selectedZone" switches to edit mode, and otherwise a new
 * DirectZone is filled in under the given site id. The Next command checks the name against the
 * zones cached locally under "Zones" plus the site id. It then calls the API to update or create,
 * writes the result back to that cache and navigates on. Commands and navigation handlers share
 * the CanNavigate flag from the base view model as a busy guard, clearing it while working and
 * setting it back in a finally block.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Interfaces;
using ElraLor.Common.Utils;
using ElraLor.Model;
using ElraLor.Resx;
using ElraLor.Views;
using Microsoft.AppCenter.Analytics;
using Prism.Navigation;
using Syncfusion.SfPicker.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class AddZoneViewModel : BaseViewModel
    {
        /// <summary>
        /// Performs the cloud create and update calls for zones in ExecuteNextCommand.
        /// </summary>
        IAPIService _apiService;
        /// <summary>
        /// Starts as an empty zone so that a "siteId" parameter can be stored on it when no
        /// "selectedZone" is passed; in edit mode it is replaced by the passed zone.
        /// </summary>
        DirectZone _ZoneDetails = new DirectZone();
        /// <summary>
        /// Create texts by default; OnNavigatingTo swaps this and the title for the save and rename
        /// texts in edit mode.
        /// </summary>
        string _NextButtonText = LanguageResources.CreateZone;
        string _PageTitleText = LanguageResources.CreateZoneTitle;
        /// <summary>
        /// Set from the "fromAddAppliance" parameter. When true, Close goes straight back without a
        /// confirmation, and the flag is forwarded to the success page after a create.
        /// </summary>
        bool _FromAddAppliance = false;
        DialogMessages _dialogMessages;

        /// <summary>
        /// True only when a "selectedZone" parameter arrived. It picks update over create, the
        /// duplicate-name rule and which error message is shown.
        /// </summary>
        bool _IsEditMode;
        /// <summary>
        /// Counts failed Next attempts in this view model. Each failure adds one in the catch of
        /// ExecuteNextCommand, and the value is sent with the next create request, so after two
        /// failures the request carries 2.
        /// </summary>
        int _RetryCount; 

        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand IconSelectedCommand { get; set; }
        public ICommand ShowInfocardsCommand { get; set; }

        public DirectZone ZoneDetails
        {
            get => _ZoneDetails;
            set
            {
                SetProperty(ref _ZoneDetails, value);
            }
        }

        public string NextButtonText
        {
            get => _NextButtonText;
            set
            {
                SetProperty(ref _NextButtonText, value);
            }
        }

        public string PageTitleText
        {
            get => _PageTitleText;
            set
            {
                SetProperty(ref _PageTitleText, value);
            }
        }

        public bool IsEditMode 
        {
            get => _IsEditMode;
            set
            {
                SetProperty(ref _IsEditMode, value);
            }
        }

        /// <summary>
        /// Dialog definitions are injected so their titles can be compared with the message
        /// returned in OnNavigatedTo.
        /// </summary>
        public AddZoneViewModel(
            INavigationService navigationService, 
            IAPIService apiService, 
            DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
            IconSelectedCommand = new Command(ExecuteIconSelectedCommand);
            ShowInfocardsCommand = new Command(ExecuteShowInfocardsCommand); 
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            try
            {
                // We need to do this to ensure that when we return from the info card page
                // to this page, that the LoadCommand (from the base view model) doesn't fire
                // which would try and show the infocards twice. 

                if (Preferences.Get($"ShowZoneInfoCards{App.CurrentUserId}", defaultValue: true))
                {
                    CanNavigate = false;
                }
                else
                {
                    CanNavigate = true;
                }

                // Order matters: the selected zone is assigned before the site id, so a passed
                // site id overwrites the one on the selected zone rather than being lost when
                // ZoneDetails is replaced.
                if (parameters.ContainsKey("selectedZone"))
                {
                    ZoneDetails = parameters.GetValue<DirectZone>("selectedZone");
                }

                if (parameters.ContainsKey("siteId"))
                {
                    ZoneDetails.SiteId = parameters.GetValue<Guid>("siteId");
                }

                if (parameters.ContainsKey("fromAddAppliance"))
                {
                    _FromAddAppliance = parameters.GetValue<bool>("fromAddAppliance");
                }

                if (parameters.ContainsKey("selectedZone"))
                {
                    // We are in edit mode
                    IsEditMode = true;
                    NextButtonText = LanguageResources.SaveChanges;
                    PageTitleText = LanguageResources.RenameZone; 
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the page still opens with whatever state was set
                // before the exception.
                Logger.LogException(ex, "OnNavigatingTo", typeof(AddZoneViewModel).ToString());
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters); 

            try
            {
                // For new zones, info cards show at most once per user: the preference key
                // includes the current user id, defaults to true, and is set to false only after
                // the info card navigation has been awaited. They are never shown automatically in
                // edit mode.
                if (!IsEditMode)
                {
                    if (Preferences.Get($"ShowZoneInfoCards{App.CurrentUserId}", defaultValue: true))
                    {
                        var navParams = new NavigationParameters
                        {
                            { "cardsList", InfoCardLists.AddZoneInfoCards }
                        };

                        await NavigationService.NavigateAsync("InfoCardPage", navParams);

                        Preferences.Set($"ShowZoneInfoCards{App.CurrentUserId}", false);
                    }
                }

                // The "message" parameter carries the answer to a dialog. Only a dialog whose
                // title equals ConfirmCancel's title is handled here, which is the one
                // ExecuteCloseCommand shows.
                if (parameters.ContainsKey("message"))
                {
                    CanNavigate = false;

                    DialogMessage dialogMessage = parameters.GetValue<DialogMessage>("message");
                    string result = dialogMessage.Result;

                    if(dialogMessage.Title == _dialogMessages.ConfirmCancel.Title)
                    {
                        switch(dialogMessage.Result)
                        {
                            // Button2 confirms leaving. In edit mode the page simply goes back;
                            // otherwise the return to root or overview is dispatched to the main
                            // thread and not awaited, so the finally runs before that navigation
                            // completes.
                            case "Button2":
                                CanNavigate = false; 
                                try
                                {
                                    // Confirmed cancel 
                                    if(IsEditMode)
                                    {
                                        await NavigationService.GoBackAsync();
                                    }
                                    else
                                    {
                                        // We're adding a new zone - we want to go back to the overview/dashboard 
                                        // OR if we are dealing with a repeater device which initially had no zones, 
                                        // then we need to go back to the ManageRepeaterDevices screen.
                                        Device.BeginInvokeOnMainThread(async () => await GoBackToRootOrOverview(ZoneDetails.SiteId, false, true));
                                    }
                                }
                                finally
                                {
                                    CanNavigate = true; 
                                }
                                break;
                            case "Button1":
                                // Cancelled .. nothing more to do 
                                break; 
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(AddZoneViewModel).ToString());
            }
            finally
            {
                // Runs on every path, releasing the CanNavigate lock that OnNavigatingTo set while
                // info cards were pending.
                CanNavigate = true; 
            }
        }

        async void ExecuteCloseCommand(object obj)
        {
            // Guards against a second tap while a previous command is still running; every command
            // in this class opens with the same pattern.
            if (CanNavigate == false) return; 

            CanNavigate = false; 

            try
            {
                // When opened from the add appliance flow there is nothing to confirm, so the page
                // just goes back. Otherwise the ConfirmCancel dialog is shown, and its answer is
                // handled in OnNavigatedTo.
                if (_FromAddAppliance)
                {
                    await NavigationService.GoBackAsync();
                }
                else
                {
                    await ShowDialogMessage(_dialogMessages.ConfirmCancel, false); 
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteCloseCommand", typeof(AddZoneViewModel).ToString());
            }
            finally
            {
                CanNavigate = true; 
            }
        }

        /// <summary>
        /// Lets the user reopen the same info cards on demand without touching the once-per-user
        /// preference.
        /// </summary>
        async void ExecuteShowInfocardsCommand(object obj)
        {
            if (CanNavigate == false) return;

            CanNavigate = false;

            try
            {
                var navParams = new NavigationParameters
                {
                    { "cardsList", InfoCardLists.AddZoneInfoCards }
                };

                await NavigationService.NavigateAsync("InfoCardPage", navParams);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteShowInfocardsCommand", typeof(AddZoneViewModel).ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }

        void ExecuteIconSelectedCommand(object obj)
        {
            if (CanNavigate == false) return;

            CanNavigate = false;

            try
            {
                try
                {
                    // The bound parameter is stored as text. A null parameter makes ToString
                    // throw, which is logged and leaves the previous icon in place.
                    ZoneDetails.Icon = obj.ToString();

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteIconSelectedCommand", typeof(AddZoneViewModel).ToString());
                }
            }
            finally
            {
                CanNavigate = true;
            }
        }

        async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate == false) return;

            CanNavigate = false;

            try
            {
                // Stops when ZoneName fails validation; the finally still restores CanNavigate.
                if (!ZoneDetails.ValidateProperty("ZoneName"))
                    return;

                // Akavache throws when the key is absent, so Catch turns a missing or unreadable
                // entry into an empty list; the null check below covers a stored null.
                var _existingZones = await Akavache.BlobCache.LocalMachine.GetObject<System.Collections.Generic.List<DirectZone>>($"Zones{ZoneDetails.SiteId}")
                .Catch(Observable.Return(new System.Collections.Generic.List<DirectZone>()));

                if (_existingZones == null)
                    _existingZones = new System.Collections.Generic.List<DirectZone>();

                bool ThisZoneNameIsAlreadyInUse = false;

                // Names are compared trimmed and case-insensitive, so " Kitchen" and "kitchen "
                // collide. In edit mode the zone's own Id is excluded, so saving an unchanged name
                // is allowed while taking another zone's name is not.
                if (IsEditMode)
                    ThisZoneNameIsAlreadyInUse = _existingZones.Where(x => x.ZoneName != null && x.ZoneName.Trim().Equals(ZoneDetails.ZoneName.Trim(), StringComparison.OrdinalIgnoreCase) && x.Id != ZoneDetails.Id).Count() > 0;
                else
                    ThisZoneNameIsAlreadyInUse = _existingZones.Where(x => x.ZoneName != null && x.ZoneName.Trim().Equals(ZoneDetails.ZoneName.Trim(), StringComparison.OrdinalIgnoreCase)).Count() > 0;

                if (!ThisZoneNameIsAlreadyInUse)
                {
                    // The loading overlay stays up for the whole save. It is disposed when the
                    // using block ends, including when an exception escapes to the catch.
                    using (var progress = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                    {
                        // Without internet access no call is made and no message is shown; the
                        // overlay closes and the page stays as it is.
                        if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            if (IsEditMode)
                            {
                                Logger.LogEvent("Calling API to update Zone", "ExecuteNextCommand", typeof(AddZoneViewModel).ToString()); 

                                await _apiService.UpdateZone(ZoneDetails);

                                Logger.LogEvent("Zone updated in cloud - updating cache", "ExecuteNextCommand", typeof(AddZoneViewModel).ToString());

                                // The cache is read again after the cloud update rather than
                                // reusing _existingZones. If the list or this zone's entry is
                                // missing, the renamed zone is added to the cached list.
                                var _existingZoneList = await Akavache.BlobCache.LocalMachine.GetObject<System.Collections.Generic.List<DirectZone>>($"Zones{ZoneDetails.SiteId}")
                                    .Catch(Observable.Return(new System.Collections.Generic.List<DirectZone>()));

                                var itemToEdit = _existingZoneList.FirstOrDefault(x => x.Id == ZoneDetails.Id);
                                if (itemToEdit == null)
                                {
                                    itemToEdit = ZoneDetails;
                                    _existingZoneList.Add(itemToEdit);
                                }
                                // When the entry was found in the cache, only the name is copied
                                // onto it; its other fields keep their cached values.
                                itemToEdit.ZoneName = ZoneDetails.ZoneName;

                                await Akavache.BlobCache.LocalMachine.InsertObject($"Zones{ZoneDetails.SiteId}", _existingZoneList);

                                NavigationParameters parameters = new NavigationParameters();
                                parameters.Add("selectedZone", itemToEdit);

                                // The updated cached entry goes back to the previous page as
                                // "selectedZone".
                                await NavigationService.GoBackAsync(parameters); 
                            }
                            else
                            {
                                Logger.LogEvent("Calling API to create zone", "ExecuteNextCommand", typeof(AddZoneViewModel).ToString());

                                // _RetryCount tells the API how many earlier attempts from this
                                // view model failed; it is 0 on the first try.
                                var response = await _apiService.CreateZone(new AddZoneRequest()
                                {
                                    ZoneDetails = this.ZoneDetails,
                                    RetryCount = _RetryCount
                                });

                                if (response != null)
                                {
                                    Logger.LogEvent("Zone created in cloud - updating cache", "ExecuteNextCommand", typeof(AddZoneViewModel).ToString());

                                    // The created zone from the response, not ZoneDetails, is
                                    // appended to the list read before the call. That list is
                                    // written back under the same site key.
                                    _existingZones.Add(response);

                                    await Akavache.BlobCache.LocalMachine.InsertObject($"Zones{ZoneDetails.SiteId}", _existingZones);

                                    NavigationParameters parameters = new NavigationParameters();
                                    parameters.Add("zoneAdded", response);
                                    parameters.Add("fromAddAppliance", _FromAddAppliance); 
                                    parameters.Add("siteId", ZoneDetails.SiteId);

                                    await NavigationService.NavigateAsync("AddZoneSuccess", parameters);
                                }
                                else
                                {
                                    Logger.LogEvent("Zone could not be created in cloud - API returned NULL", "ExecuteNextCommand", typeof(AddZoneViewModel).ToString());

                                    // A null response becomes an exception so it reaches the same
                                    // catch as other failures, increasing the retry count and
                                    // showing the add-zone error.
                                    throw new Exception("Error adding zone - API returned null"); 
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A duplicate name shows a dialog and saves nothing.
                    await ShowDialogMessage(_dialogMessages.AddZone_ZoneNameAlreadyExists, true); 
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a failed update, raises the count used by the next
                // create request.
                _RetryCount = _RetryCount + 1; 

                // The rename or add error message is chosen by mode. The zone Id is passed only in
                // edit mode; a new zone passes Guid.Empty.
                HandleError(ex, "ExecuteNextCommand", typeof(AddZoneViewModel).ToString(), IsEditMode ? _dialogMessages.AddZone_ErrorOccurredRenamingZone : _dialogMessages.AddZone_ErrorOccurredAddingZone, IsEditMode ? ZoneDetails.Id : Guid.Empty); 
            }
            finally
            {
                CanNavigate = true; 
            }
        }
    }
}
