/*
 * Collects the friendly name for a new appliance while the in-progress AddApplianceRequest is held
 * in the in-memory Akavache cache under the key "AddApplianceRequest". When navigation brings
 * loadFromCache set to true, the cached request and its site id are restored. Next validates the
 * name, rejects it if any appliance in the site's cached zones already has it, then caches the
 * request and opens AddEditApplianceBLE. Close only shows a cancel confirmation, and its reply
 * arrives later in OnNavigatedTo, which clears the cached requests and leaves the flow.
 * CanNavigate is cleared while a command or reply is being handled, so repeated taps are ignored.
 */
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class AddApplianceNameViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        /// <summary>
        /// Dialog definitions to show; OnNavigatedTo compares a returned message's title against
        /// ConfirmCancel to tell which dialog replied.
        /// </summary>
        private DialogMessages _dialogMessages;

     
        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }

        private AddApplianceRequest _AddApplianceRequest = new AddApplianceRequest();
        public AddApplianceRequest AddApplianceRequest
        {
            get { return _AddApplianceRequest; }
            set { SetProperty(ref _AddApplianceRequest, value); }
        }

        /// <summary>
        /// Set only by LoadFromCache; it builds the zone cache key in Next and is passed to the
        /// next page and to the return navigation.
        /// </summary>
        private Guid _SiteId { get; set; }


        private string _NextButtonText = Resx.LanguageResources.SaveName;
        public string NextButtonText
        {
            get { return _NextButtonText; }
            set { SetProperty(ref _NextButtonText, value); }
        }

        public AddApplianceNameViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) :
            base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
        }

        /// <summary>
        /// Because this is async void, every exception has to be caught here; the finally
        /// re-enables commands even when the cache load fails. The cache is read only when
        /// loadFromCache is present and true.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("loadFromCache"))
                {
                    if (parameters.GetValue<bool>("loadFromCache"))
                    {
                        await LoadFromCache();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatingTo), this.GetType().ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }


        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("message"))
                {
                    // Blocks the commands while a dialog reply is processed.
                    CanNavigate = false;

                    var _messageButton = parameters.GetValue<DialogMessage>("message");
                    var _buttonTitle = _messageButton.Result;

                    // Only the cancel confirmation is acted on; other dialog results that arrive
                    // here are ignored, and Button1 ("NO") just keeps the user on this screen.
                    if (_messageButton.Title == _dialogMessages.ConfirmCancel.Title)
                    {
                        switch (_messageButton.Result)
                        {
                            case "Button2":
                                CanNavigate = false;
                                try
                                {
                                    // Invalidates every cached AddApplianceRequest object, not
                                    // only the one under the "AddApplianceRequest" key.
                                    await BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();

                                    //Don't await here to update MainThread
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        // Because this is queued rather than awaited, the finally
                                        // below sets CanNavigate back to true before this
                                        // navigation completes.
                                        await GoBackToRootOrOverview(_SiteId, false, true);
                                    });
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }

                                break;
                            case "Button1":

                                break;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), this.GetType().ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// A failed lookup is logged, and the current request and site id stay as they were.
        /// </summary>
        private async Task LoadFromCache()
        {
            try
            {
                var cache = await BlobCache.InMemory.GetObject<AddApplianceRequest>("AddApplianceRequest");
                // Drops validation errors stored with the cached request so that the restored form
                // starts without them; either level may be null.
                cache.Errors?.Errors?.Clear();

                AddApplianceRequest = cache;
                _SiteId = cache.SiteId;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(LoadFromCache), this.GetType().ToString());
            }
        }

        /// <summary>
        /// Async void command: the guard plus the finally keep one run at a time and re-enable the
        /// button afterwards.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            if (!CanNavigate)
                return;

            CanNavigate = false;

            try
            {
                //manually call for validation now
                if (AddApplianceRequest.ValidateProperty(nameof(AddApplianceRequest.ApplianceFriendlyName)))
                {
                    //Check that Appliance Name doesn't exist.
                    var cachedZones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                    // With the Catch above returning an empty list on a failed lookup and this
                    // handling a stored null, a site without cached zones never reports a
                    // duplicate.
                    var zoneList = cachedZones ?? new List<DirectZone>();

                    var allAppliances = zoneList.SelectMany(x => x.DirectAppliances).ToList();

                    // Names are compared trimmed and case-insensitively, so "Kettle" matches an
                    // existing " kettle " and gives a count of 1; appliances with a null name are
                    // skipped.
                    var existingAppliancesWithSameName = allAppliances.Count(x => (x.FriendlyName != null && x.FriendlyName.Trim().Equals(AddApplianceRequest.ApplianceFriendlyName.Trim(), StringComparison.OrdinalIgnoreCase)));

                    if (existingAppliancesWithSameName < 1)
                    {
                        // Stored so the following page, or a later return here with loadFromCache,
                        // can read the request.
                        await BlobCache.InMemory.InsertObject("AddApplianceRequest", AddApplianceRequest);

                        var navParams = new NavigationParameters();
                        navParams.Add("siteId", _SiteId);
                        navParams.Add("pageType", AddEditApplianceBLEPageType.AddAppliance);
                        await NavigationService.NavigateAsync("AddEditApplianceBLE", navParams);
                    }
                    else
                    {
                        await ShowDialogMessage(_dialogMessages.ApplianceNameAlreadyExists, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteNextCommand), this.GetType().ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }


        /// <summary>
        /// The cancel itself happens in OnNavigatedTo when the ConfirmCancel reply comes back with
        /// Button2.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (!CanNavigate)
                return;

            CanNavigate = false;
            try
            {
                await ShowDialogMessage(_dialogMessages.ConfirmCancel, false);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteCloseCommand), this.GetType().ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }
}
