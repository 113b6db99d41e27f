/*
 * Drives the step of an add-appliance flow where the user picks the zone that will receive the
 * appliance. The in-progress AddApplianceRequest is saved in Akavache's in-memory cache under the
 * key "AddApplianceRequest" before each navigation away, and restored when the page is navigated
 * to with "loadFromCache" set. Zones come from the LocalMachine cache under "Zones" plus the site
 * id, are sorted by name and labelled with their appliance counts. Results from the
 * cancel-confirmation and add-appliance dialogs come back as navigation parameters to
 * OnNavigatedTo. The CanNavigate flag is cleared while a command or result runs and set again in a
 * finally block, so a second tap is ignored until the first finishes.
 */
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Newtonsoft.Json;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// Holds the request being built, the zone the user chose and the zone list the page binds to.
    /// </summary>
    public class AddApplianceToZoneViewModel : BaseViewModel
    {

        #region PROPERTIES

        private readonly IAPIService _apiService;
        /// <summary>
        /// Supplies the dialog definitions shown from this page, and the cancel-confirmation title
        /// used to recognise that dialog's result when it returns.
        /// </summary>
        DialogMessages _dialogMessages;

        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// Set to true while GetZonesAndAppliances reads the cache, and reset to false in its
        /// finally block even when the read throws.
        /// </summary>
        bool _IsRefreshing;
        public bool IsRefreshing
        {
            get => _IsRefreshing;
            set => SetProperty(ref _IsRefreshing, value);
        }

        /// <summary>
        /// True when the zone list read from the cache has no entries.
        /// </summary>
        private bool _HasNoZones;

        public bool HasNoZones
        {
            get => _HasNoZones;
            set => SetProperty(ref _HasNoZones, value);
        }

        /// <summary>
        /// Starts as an empty request so commands can set ZoneId before any cache load;
        /// LoadFromCache swaps in the cached instance. Its SiteId is the suffix of the zones cache
        /// key.
        /// </summary>
        AddApplianceRequest _AddApplianceRequest = new AddApplianceRequest();

        public AddApplianceRequest AddApplianceRequest
        {
            get { return _AddApplianceRequest; }
            set { SetProperty(ref _AddApplianceRequest, value); }
        }


        /// <summary>
        /// Set by ZoneSelectedCommand and read again when the add-appliance dialog reports success,
        /// to find the same zone in the cached list.
        /// </summary>
        DirectZone _SelectedZone;

        public DirectZone SelectedZone
        {
            get { return _SelectedZone; }
            set { SetProperty(ref _SelectedZone, value); }
        }


        public ICommand ZoneSelectedCommand { get; set; }

        public ICommand AddAZoneCommand { get; set; }

        /// <summary>
        /// Copied from the cached request in LoadFromCache and passed to the back navigation after
        /// a confirmed cancel.
        /// </summary>
        private Guid _SiteId { get; set; }

        /// <summary>
        /// Replaced as a whole collection on each reload rather than edited in place.
        /// </summary>
        private ObservableCollection<DirectZone> _AvailableZones;
        public ObservableCollection<DirectZone> AvailableZones
        {
            get => _AvailableZones;
            set => SetProperty(ref _AvailableZones, value);
        }

        public ICommand ZoneHelpCommand { get; set; }

        #endregion

        #region CONSTRUCTOR

        public AddApplianceToZoneViewModel(INavigationService navigationService,
                                                IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            CloseCommand = new Command(ExecuteCloseCommand);
            AddAZoneCommand = new Command(ExecuteAddAZoneCommand);
            ZoneSelectedCommand = new Command(ExecuteZoneSelectedCommand);
            ZoneHelpCommand = new Command(ExecuteZoneHelpCommand);
        }

        /// <summary>
        /// Loads data only when one of two flags is true. When a "loadFromCache" key is present,
        /// "fromZoneSuccess" is not checked at all. With neither key, no zones are loaded here.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("loadFromCache"))
                {
                    if (parameters.GetValue<bool>("loadFromCache"))
                    {
                        // The request must be restored first, because GetZonesAndAppliances builds
                        // its cache key from AddApplianceRequest.SiteId.
                        await LoadFromCache();

                        await GetZonesAndAppliances();
                    }
                }
                else if (parameters.ContainsKey("fromZoneSuccess"))
                {
                    if (parameters.GetValue<bool>("fromZoneSuccess"))
                    {
                        await GetZonesAndAppliances();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatingTo), typeof(AddApplianceToZoneViewModel).ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Handles results sent back by dialogs. A "message" parameter carries a dialog answer; an
        /// "addApplianceDialogResult" parameter carries the outcome of the add-appliance dialog.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("message"))
                {
                    CanNavigate = false;

                    var dialogMessage = parameters.GetValue<DialogMessage>("message");

                    var returnResult = dialogMessage.Result;

                    // Dialogs are matched by title. Only the "Button2" answer of the cancel
                    // confirmation ends the flow; any other answer leaves the page as it is.
                    if (dialogMessage.Title == _dialogMessages.ConfirmCancel.Title)
                    {
                        if (dialogMessage.Result == "Button2")
                        {
                            // Clear AddApplianceRequest from cache.
                            CanNavigate = false;

                            try
                            {
                                // Removes every cached AddApplianceRequest from the in-memory
                                // cache, so a later flow does not restore this one.
                                await BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>().GetAwaiter();

                                // The back navigation is queued on the main thread and runs after
                                // this handler has continued.
                                Device.BeginInvokeOnMainThread(OnBackButtonPressed);
                            }
                            finally
                            {
                                CanNavigate = true;
                            }
                        }
                    }

                    dialogMessage = null;
                    returnResult = null;
                }

                if (parameters.ContainsKey("addApplianceDialogResult"))
                {
                    var addAppResult = parameters.GetValue<AddApplianceDialogResult>("addApplianceDialogResult");

                    CanNavigate = false;

                    try
                    {
                        switch (addAppResult)
                        {
                            case AddApplianceDialogResult.ApplianceAddedSuccessfully:

                                try
                                {
                                    var appliance = parameters.GetValue<DirectAppliance>("appliance");

                                    // Add Appliance to Cache.
                                    var tempZones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>
                                                            (string.Format(
                                                                "Zones{0}",
                                                                    AddApplianceRequest.SiteId))
                                                                        .Catch(Observable.Return(new List<DirectZone>()));

                                    if (tempZones == null)
                                        tempZones = new List<DirectZone>();

                                    var zone = tempZones.FirstOrDefault(z => z.Id == SelectedZone.Id);

                                    if (zone != null)
                                    {
                                        // Adds a new object holding only these seven properties of
                                        // the received appliance. Any other property keeps its
                                        // default in the cache.
                                        zone.DirectAppliances.Add(
                                            new DirectAppliance
                                            {
                                                Id = appliance.Id,
                                                FriendlyName = appliance.FriendlyName,
                                                SecurityCode = appliance.SecurityCode,
                                                ZoneName = appliance.ZoneName,
                                                ZoneId = appliance.ZoneId,
                                                BLEIdentifier = appliance.BLEIdentifier,
                                                ProductModelName = appliance.ProductModelName
                                            });

                                        // Writes the whole list back under the same key, so the
                                        // zone's appliance count includes the new appliance the
                                        // next time zones are loaded.
                                        await BlobCache.LocalMachine.InsertObject(
                                                                    string.Format(
                                                                        "Zones{0}",
                                                                        AddApplianceRequest.SiteId),
                                                                    tempZones).GetAwaiter();

                                        var addAppParams = new NavigationParameters()
                                        {
                                            { "applianceAdded", appliance },
                                            { "siteId", AddApplianceRequest.SiteId }
                                        };

                                        await NavigationService.NavigateAsync("AddApplianceSuccess", addAppParams);
                                    }
                                    else
                                    {
                                        // Thrown so that a missing zone takes the same logging and
                                        // retry-dialog path as any other failure in this case.
                                        throw new Exception(
                                                $"Zone could not be loaded from cache: SelectedZoneId: {SelectedZone.Id}");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Each failed attempt raises the request's RetryCount before
                                    // the error dialog with a retry button is shown.
                                    AddApplianceRequest.RetryCount++;

                                    Logger.LogException(ex, nameof(OnNavigatedTo), typeof(AddApplianceToZoneViewModel).ToString());

                                    await ShowDialogMessage(_dialogMessages.AddAppliance_ErrorOccurredAddingAppliance, addRetryButton: true);
                                }

                                break;

                            // Any result other than success is treated as a failure and shows the
                            // same retry dialog.
                            default:

                                AddApplianceRequest.RetryCount++;

                                await ShowDialogMessage(_dialogMessages.AddAppliance_ErrorOccurredAddingAppliance, addRetryButton: true);

                                break;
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
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(AddApplianceToZoneViewModel).ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Reads the request saved before navigating away. If the key is absent, the read throws
        /// and the exception is logged, leaving the current request and _SiteId as they were.
        /// </summary>
        private async Task LoadFromCache()
        {
            try
            {
                var cachedAppRequest = await BlobCache.InMemory.GetObject<AddApplianceRequest>("AddApplianceRequest").GetAwaiter();

                // Clears errors recorded on the earlier attempt so they are not carried into this
                // one; either level may be null.
                cachedAppRequest.Errors?.Errors?.Clear();

                AddApplianceRequest = cachedAppRequest;

                _SiteId = cachedAppRequest.SiteId;

                cachedAppRequest = null;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(LoadFromCache), typeof(AddApplianceToZoneViewModel).ToString());
            }
        }

        /// <summary>
        /// Only opens the cancel confirmation. The answer comes back to OnNavigatedTo as a
        /// "message" parameter carrying the same title.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await ShowDialogMessage(_dialogMessages.ConfirmCancel);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(AddApplianceToZoneViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Saves the request before going to AddZone, so the page can restore it when navigated to
        /// again with "loadFromCache". AddZone gets the site id and a flag saying it was opened
        /// from this flow.
        /// </summary>
        private async void ExecuteAddAZoneCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {

                    // Save AddApplianceRequest to cache.
                    await BlobCache.InMemory.InsertObject("AddApplianceRequest", AddApplianceRequest).GetAwaiter();

                    var param = new NavigationParameters()
                    {
                        { "fromAddAppliance", true },
                        { "siteId", AddApplianceRequest.SiteId }
                    };

                    await NavigationService.NavigateAsync("AddZone", param);

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteAddAZoneCommand), typeof(AddApplianceToZoneViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Records the tapped zone on the request and caches the request before opening the
        /// add-appliance dialog, whose outcome returns as "addApplianceDialogResult". If the
        /// parameter is not a DirectZone, SelectedZone becomes null, the next line throws and the
        /// exception is only logged.
        /// </summary>
        private async void ExecuteZoneSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    SelectedZone = obj as DirectZone;

                    AddApplianceRequest.ZoneId = SelectedZone.Id;

                    // Save AddApplianceRequest to cache.
                    await BlobCache.InMemory.InsertObject("AddApplianceRequest", AddApplianceRequest).GetAwaiter();

                    await NavigationService.NavigateAsync("DialogAddAppliance");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteZoneSelectedCommand), typeof(AddApplianceToZoneViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }

            }
        }

        /// <summary>
        /// Opens the info-card page with the add-zone card list.
        /// </summary>
        private async void ExecuteZoneHelpCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                    {
                        { "cardsList", InfoCardLists.AddZoneInfoCards }
                    };

                    await NavigationService.NavigateAsync("InfoCardPage", param);

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteZoneHelpCommand), typeof(AddApplianceToZoneViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Reads the site's zones from the LocalMachine cache; a missing key gives an empty list,
        /// so HasNoZones becomes true.
        /// </summary>
        private async Task GetZonesAndAppliances()
        {
            try
            {
                IsRefreshing = true;

                var tempZones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>
                                        (string.Format(
                                            "Zones{0}",
                                                AddApplianceRequest.SiteId))
                                                    .Catch(Observable.Return(new List<DirectZone>()));

                if (tempZones != null)
                {
                    foreach (var zone in tempZones)
                    {
                        // The label is the count followed by the singular word only when the count
                        // is exactly one. For example, 1 gives "1 " plus ProductLowercase, and 0
                        // or 3 give the count plus ProductsLowercase.
                        zone.ZoneSubText = $"{zone.DirectAppliances.Count} {(zone.DirectAppliances.Count == 1 ? LanguageResources.ProductLowercase : LanguageResources.ProductsLowercase)}";
                    }

                    // Sorted by ZoneName before binding, so the order does not depend on the order
                    // stored in the cache.
                    AvailableZones = new ObservableCollection<DirectZone>(tempZones.OrderBy(x => x.ZoneName).ToList());

                    HasNoZones = AvailableZones == null || AvailableZones.Count < 1;
                }


            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(GetZonesAndAppliances), typeof(AddApplianceToZoneViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        #region BACK BUTTON

        /// <summary>
        /// Runs after a confirmed cancel, using the site id restored from the cached request.
        /// </summary>
        private async void OnBackButtonPressed()
        {
            await GoBackToRootOrOverview(_SiteId, false, true);
        }

        #endregion BACK BUTTON

        #endregion
    }
}
