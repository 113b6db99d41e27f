/*
 * A view model for a zone-picking screen that either applies a chosen schedule to several zones,
 * moves one or more appliances to another zone, or moves appliances out of a zone before deleting
 * that zone. OnNavigatingTo reads the mode, site, current zone and the schedule or appliance ids
 * from the navigation parameters into private fields and sets the mode's texts. OnNavigatedTo then
 * loads the site's zones through the Akavache "Zones{siteId}" cache, falling back to the API. A
 * zone tap either toggles a tick (schedule mode) or runs the API move, and then the delete. After
 * a successful API call, the cached zone list is rewritten and the app navigates to a success
 * page. The CanNavigate flag is cleared while a command runs so repeated taps are ignored until it
 * finishes.
 */
using Acr.UserDialogs;
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class SelectZoneViewModel : BaseViewModel
    {
        /// <summary>
        /// Predefined dialog texts; the Title of DeleteZoneButAppliancesMoved_Error is also used in
        /// OnNavigatedTo to recognise a returning message.
        /// </summary>
        DialogMessages _dialogMessages;
        IAPIService _apiService;

        #region Command Declarations
        public ICommand ZoneSelectedCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        #endregion

        #region Bindable Properties
        /// <summary>
        /// Replaced by a new collection on every cache emission, sorted by ZoneName and without the
        /// current zone.
        /// </summary>
        private ObservableCollection<DirectZone> _Zones;
        public ObservableCollection<DirectZone> Zones
        {
            get
            {
                return _Zones;
            }
            set
            {
                SetProperty(ref _Zones, value);
            }
        }
        /// <summary>
        /// Set on every tap; in the move and delete modes it is the target zone whose Id and SiteId
        /// feed the API requests and success page.
        /// </summary>
        private DirectZone _SelectedZone;
        public DirectZone SelectedZone
        {
            get
            {
                return _SelectedZone;
            }
            set
            {
                this.SetProperty<DirectZone>(ref _SelectedZone, value);
            }
        }
        private string _Title;
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                this.SetProperty(ref _Title, value);
            }
        }
        private string _Subtitle;
        public string Subtitle
        {
            get
            {
                return _Subtitle;
            }
            set
            {
                this.SetProperty(ref _Subtitle, value);
            }
        }
        /// <summary>
        /// Empty-list text, chosen per mode in OnNavigatingTo.
        /// </summary>
        private string _NoZoneDetail;
        public string NoZoneDetail
        {
            get
            {
                return _NoZoneDetail;
            }
            set
            {
                this.SetProperty(ref _NoZoneDetail, value);
            }
        }

        private bool _IsRefreshing;
        public bool IsRefreshing
        {
            get
            {
                return _IsRefreshing;
            }
            set { SetProperty(ref _IsRefreshing, value); }
        }
        /// <summary>
        /// True only in CopyScheduleTo, where taps tick zones instead of acting at once.
        /// </summary>
        private bool _IsMultiselect;
        public bool IsMultiselect
        {
            get
            {
                return _IsMultiselect;
            }
            set { this.SetProperty(ref _IsMultiselect, value); }
        }

        /// <summary>
        /// Recomputed after each load from the final Zones count.
        /// </summary>
        private bool _HasNoZones;
        public bool HasNoZones
        {
            get
            {
                return _HasNoZones;
            }
            set { SetProperty(ref _HasNoZones, value); }
        }
        /// <summary>
        /// True only when at least one zone remains after the current zone is filtered out.
        /// </summary>
        private bool _ShowTitle;
        public bool ShowTitle
        {
            get
            {
                return _ShowTitle;
            }
            set { SetProperty(ref _ShowTitle, value); }
        }
        #endregion

        #region Propeties
        /// <summary>
        /// Part of the cache key "Zones{siteId}" and sent in the move and schedule requests; stays
        /// Guid.Empty if no siteId is passed.
        /// </summary>
        private Guid _SiteId { get; set; }
        /// <summary>
        /// Zone the appliances come from (and the zone deleted in DeleteZone mode); Guid.Empty
        /// means the zone list is not filtered.
        /// </summary>
        private Guid _CurrentZoneId { get; set; }

        /// <summary>
        /// Holds the enum's default value until a selectZoneMode parameter is read.
        /// </summary>
        private SelectZoneMode _SelectZoneMode;

        /// <summary>
        /// Only set in CopyScheduleTo; ExecuteSaveCommand reads its Id and ScheduleName.
        /// </summary>
        private DirectSchedule _SelectedSchedule { get; set; } = null;

        /// <summary>
        /// Appliance ids to move; starts empty so the Count checks in ExecuteZoneSelectedCommand do
        /// nothing when no ids were passed.
        /// </summary>
        private List<string> _SelectedAppliances { get; set; } = new List<string>();

        #endregion


        #region Constructors
        /// <summary>
        /// Commands are created once here and bound by the page; the API service and dialog texts
        /// are kept for the command handlers.
        /// </summary>
        public SelectZoneViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            _apiService = apiService;

            ZoneSelectedCommand = new Command(ExecuteZoneSelectedCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
            SaveCommand = new Command(ExecuteSaveCommand);

        }
        #endregion

        #region Overrides
        /// <summary>
        /// Runs before the page is shown, so the fields and texts are ready before OnNavigatedTo
        /// loads zones.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            if (parameters.ContainsKey("currentZoneId"))
            {
                _CurrentZoneId = parameters.GetValue<Guid>("currentZoneId");
            }
            if (parameters.ContainsKey("siteId"))
            {
                _SiteId = parameters.GetValue<Guid>("siteId");
            }
            if (parameters.ContainsKey("currentZoneId"))
            {
                _CurrentZoneId = parameters.GetValue<Guid>("currentZoneId");
            }
            if (parameters.ContainsKey("selectZoneMode"))
            {
                _SelectZoneMode = parameters.GetValue<SelectZoneMode>("selectZoneMode");
                // The mode decides the texts, whether taps multi-select, and which extra parameter
                // is read; DeleteZone reuses the move-appliances texts.
                switch (_SelectZoneMode)
                {
                    case SelectZoneMode.CopyScheduleTo:
                        Title = LanguageResources.SetScheduleForZones;
                        Subtitle = LanguageResources.SelectTheZonesToApplyScheduleTo;
                        IsMultiselect = true;
                        // Read without a ContainsKey check, unlike the other keys.
                        _SelectedSchedule = parameters.GetValue<DirectSchedule>("selectedSchedule");
                        NoZoneDetail = LanguageResources.NoZonesInSite;
                        break;
                    case SelectZoneMode.MoveSingleAppliance:
                        Title = LanguageResources.MoveAppliance;
                        Subtitle = LanguageResources.SelectTheZoneYouWantToMoveTheApplianceTo;
                        IsMultiselect = false;
                        _SelectedAppliances = parameters.GetValue<List<string>>("selectedAppliances");
                        NoZoneDetail = LanguageResources.NoOtherZonesDetail;
                        break;
                    case SelectZoneMode.MoveMultipleAppliances:
                        Title = LanguageResources.MoveAppliances;
                        Subtitle = LanguageResources.SelectTheZoneYouWantToMoveTheAppliancesTo;
                        IsMultiselect = false;
                        _SelectedAppliances = parameters.GetValue<List<string>>("selectedAppliances");
                        NoZoneDetail = LanguageResources.NoOtherZonesDetail;
                        break;
                    case SelectZoneMode.DeleteZone:
                        Title = LanguageResources.MoveAppliances;
                        Subtitle = LanguageResources.SelectTheZoneYouWantToMoveTheAppliancesTo;
                        IsMultiselect = false;
                        _SelectedAppliances = parameters.GetValue<List<string>>("selectedAppliances");
                        NoZoneDetail = LanguageResources.NoOtherZonesDetail;
                        break;
                }
            }

        }
        /// <summary>
        /// Exceptions from the awaited navigation calls end in the catch below and are only logged.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // When a later page comes back with goBack true, this page passes goBack and
                // refreshAppliances further back so the pages unwind in one chain and the earlier
                // page reloads.
                if (parameters.ContainsKey("goBack"))
                {
                    bool goBack = parameters.GetValue<bool>("goBack");
                    if (goBack)
                    {
                        NavigationParameters param = new NavigationParameters();
                        param.Add("goBack", true);
                        param.Add("refreshAppliances", true);
                        await NavigationService.GoBackAsync(param);
                    }
                }
                // Zones are only loaded when both siteId and selectZoneMode arrive; force true
                // makes the cache treat its entry as expired, so the server is queried even when a
                // cached list exists.
                if (parameters.ContainsKey("siteId"))
                {
                    if (parameters.ContainsKey("selectZoneMode"))
                    {
                        GetZonesAndAppliances(true);
                    }
                }

                // A page returning this delete error message means the appliances were already
                // moved, so this page goes back with refreshAppliances instead of staying on a
                // stale list.
                if (parameters.ContainsKey("message"))
                {
                    DialogMessage dialogMessage = parameters.GetValue<DialogMessage>("message");
                    if (dialogMessage.Title == _dialogMessages.DeleteZoneButAppliancesMoved_Error.Title)
                    {
                        NavigationParameters param = new NavigationParameters();
                        param.Add("refreshAppliances", true);
                        await NavigationService.GoBackAsync(param);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(SelectZoneViewModel).ToString());
            }

        }
        #endregion

        #region Methods
        /// <summary>
        /// GetAndFetchLatest first emits any cached list and then, if the predicate returns true,
        /// calls the server and emits and stores the fresh list, so the Subscribe callback can run
        /// twice. Errors from the fetch arrive in the err callback; the surrounding try only covers
        /// setting up the subscription.
        /// </summary>
        private void GetZonesAndAppliances(bool force = false)
        {
            try
            {
                Akavache.BlobCache.LocalMachine.GetAndFetchLatest<List<DirectZone>>($"Zones{_SiteId}", async () => await GetZonesAndAppliancesFromServer(),
                     offset =>
                     {
                         // offset is when the cached entry was stored; for example, an entry
                         // stored 25 hours ago gives elapsed 25h, which is over 24h, so it is
                         // refreshed even without force.
                         TimeSpan elapsed = DateTimeOffset.Now - offset;
                         bool expiredCache = force || ((elapsed) > new TimeSpan(24, 00, 00)); // cache timeout 24 hrs
                         return expiredCache;
                     }).
                     Subscribe(zonesAndAppliances =>
                     {
                         if (zonesAndAppliances != null)
                         {


                             // Removes the zone the appliances are being moved from, so it is not
                             // offered as a target.
                             if (_CurrentZoneId != Guid.Empty)
                             {
                                 zonesAndAppliances = zonesAndAppliances.Where(x => x.Id != _CurrentZoneId).ToList();
                             }

                             ShowTitle = zonesAndAppliances.Count > 0;

                             // The sorted collection holds the same DirectZone objects as the
                             // list, so the subtext set in the loop below belongs to the zones in
                             // Zones.
                             Zones = new ObservableCollection<DirectZone>(zonesAndAppliances.OrderBy(x => x.ZoneName));

                             foreach (DirectZone zone in zonesAndAppliances)
                             {
                                 // Singular only for exactly one: 1 appliance gives "1 " plus
                                 // ProductLowercase, while 0 or 3 use ProductsLowercase.
                                 zone.ZoneSubText = $"{zone.DirectAppliances.Count} {(zone.DirectAppliances.Count == 1 ? LanguageResources.ProductLowercase : LanguageResources.ProductsLowercase)}";
                             }

                         }
                         else
                         {
                             ShowTitle = false;
                             Zones = new ObservableCollection<DirectZone>();
                         }

                         // Covers both a null result and a list left empty after the current zone
                         // is removed.
                         if ((Zones.Count) < 1)
                         {
                             HasNoZones = true;
                         }
                         else
                         {
                             HasNoZones = false;
                         }

                     }, err =>
                     {
                         // Fetch failures, including the NoInternetException thrown by the server
                         // call, are passed to HandleError.
                         HandleError(err, "GetZonesAndAppliances", typeof(SelectZoneViewModel).ToString());
                     });


            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "GetZonesAndAppliances", typeof(SelectZoneViewModel).ToString());
            }
        }

        /// <summary>
        /// Throws NoInternetException when there is no internet access; inside
        /// GetZonesAndAppliances this reaches the err callback rather than a catch.
        /// </summary>
        public async Task<List<DirectZone>> GetZonesAndAppliancesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");
            Logger.LogEvent($"Calling API to zones for site", "GetZonesAndAppliancesFromServer", typeof(SelectZoneViewModel).ToString());
            List<DirectZone> zones = await _apiService.GetZonesForSite(_SiteId);
            return zones;
        }


        /// <summary>
        /// CanNavigate is cleared before any await so that a second tap during the API call or
        /// navigation is ignored; the finally sets it back.
        /// </summary>
        private async void ExecuteZoneSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The command parameter is the tapped zone, cast directly to DirectZone.
                    SelectedZone = (DirectZone)obj;
                    switch (_SelectZoneMode)
                    {
                        case SelectZoneMode.CopyScheduleTo:
                            // Only flips the tick; nothing is saved until SaveCommand reads the
                            // IsSelected flags.
                            if (!SelectedZone.IsSelected)
                            {
                                SelectedZone.IsSelected = true;
                            }
                            else
                            {
                                SelectedZone.IsSelected = false;
                            }
                            break;
                        case SelectZoneMode.MoveSingleAppliance:
                        case SelectZoneMode.MoveMultipleAppliances:
                            // Without appliance ids the tap does nothing.
                            if (_SelectedAppliances.Count > 0)
                            {
                                // The loading indicator stays up for the API call and the
                                // following navigation or error dialog, until the using block
                                // ends.
                                using (_dialogs.Loading(ElraLor.Resx.LanguageResources.Saving, null, null, true, MaskType.None))
                                {
                                    if (await MoveAppliances())
                                    {
                                        NavigationParameters param = new NavigationParameters();
                                        param.Add("zoneName", _SelectedZone.ZoneName);
                                        // The success page type follows the id count, not the
                                        // mode: 2 ids give MultipleAppliances, while 1 id gives
                                        // SingleAppliance even in MoveMultipleAppliances mode.
                                        if (_SelectedAppliances.Count > 1)
                                        {
                                            param.Add("moveApplianceSuccessMode", MoveApplianceSuccessPageType.MultipleAppliances);
                                        }
                                        else
                                        {
                                            param.Add("moveApplianceSuccessMode", MoveApplianceSuccessPageType.SingleAppliance);
                                        }
                                        await NavigationService.NavigateAsync("MoveApplianceSuccess", param);
                                    }
                                    else
                                    {
                                        // The error text is chosen by mode; DeleteZone mode never
                                        // reaches this branch.
                                        if (_SelectZoneMode == SelectZoneMode.MoveSingleAppliance)
                                        {
                                            await ShowDialogMessage(_dialogMessages.ChangeApplianceZoneError, true);
                                        }
                                        else if (_SelectZoneMode == SelectZoneMode.MoveMultipleAppliances)
                                        {
                                            await ShowDialogMessage(_dialogMessages.ChangeZoneForAppliancesError, true);
                                        }
                                    }
                                }
                            }
                            break;
                        case SelectZoneMode.DeleteZone:
                            // Needs a known source zone and at least one appliance; otherwise the
                            // tap does nothing and no zone is deleted.
                            if (_CurrentZoneId != Guid.Empty && _SelectedAppliances.Count > 0)
                            {
                                using (_dialogs.Loading(ElraLor.Resx.LanguageResources.Saving, null, null, true, MaskType.None))
                                {
                                    // Appliances are moved before the zone is deleted; if the move
                                    // fails, DeleteZone is never called.
                                    if (await MoveAppliances())
                                    {

                                        if (await DeleteZone())
                                        {
                                            NavigationParameters param = new NavigationParameters();
                                            param.Add("zoneName", _SelectedZone.ZoneName);
                                            param.Add("siteId", _SelectedZone.SiteId);
                                            param.Add("moveApplianceSuccessMode", MoveApplianceSuccessPageType.ZoneDeletedAppliancesMoved);
                                            await NavigationService.NavigateAsync("MoveApplianceSuccess", param);
                                        }
                                        else
                                        {
                                            // This message's Title is the one OnNavigatedTo checks
                                            // when it comes back, so the page then returns with
                                            // refreshAppliances.
                                            await ShowDialogMessage(_dialogMessages.DeleteZoneButAppliancesMoved_Error, true);
                                        }
                                    }
                                    else
                                    {
                                        await ShowDialogMessage(_dialogMessages.ChangeZoneForAppliancesError, true);
                                    }
                                }
                            }
                            break;

                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteZoneSelectedCommand", typeof(SelectZoneViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }


        }

        /// <summary>
        /// Deletes the current zone through the API, then removes it from the cached list; returns
        /// false after HandleError if any step throws.
        /// </summary>
        private async Task<bool> DeleteZone()
        {
            bool result = false;
            try
            {
                // Only SiteId and Id are filled; SiteId comes from the tapped zone, and the cache
                // key below uses it too.
                DirectZone deleteZone = new DirectZone { SiteId = SelectedZone.SiteId, Id = _CurrentZoneId };

                Logger.LogEvent($"Calling API delete zone", "DeleteZone", typeof(SelectZoneViewModel).ToString());
                await _apiService.DeleteZone(deleteZone);

                Logger.LogEvent($"Zone deleted in cloud - updating cache", "DeleteZone", typeof(SelectZoneViewModel).ToString());
                // A missing or unreadable cache entry becomes an empty list through Catch, and
                // that empty list is then written back.
                List<DirectZone> zones = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));
                zones = zones.Where(x => x.Id != _CurrentZoneId).ToList();
                await Akavache.BlobCache.LocalMachine.InsertObject<List<DirectZone>>($"Zones{SelectedZone.SiteId}", zones);

                // Only reached when both the API call and the cache rewrite complete.
                result = true;


            }
            catch (Exception ex)
            {
                this.HandleError(ex, "DeleteZone", typeof(SelectZoneViewModel).ToString());
            }
            return result;

        }

        /// <summary>
        /// Sends one request with the target zone, site and all selected appliance ids, then
        /// mirrors the move in the cached zone list so later loads show it without a server call.
        /// </summary>
        private async Task<bool> MoveAppliances()
        {
            bool result = false;
            try
            {
                UpdateZoneForAppliancesRequest update = new UpdateZoneForAppliancesRequest() { NewZoneId = SelectedZone.Id, SiteId = _SiteId, ApplianceIds = _SelectedAppliances };

                Logger.LogEvent($"Calling API to update zone for appliances", "MoveAppliances", typeof(SelectZoneViewModel).ToString());
                await _apiService.UpdateZoneForAppliances(update);

                Logger.LogEvent($"Zone for appliances updated in cloud - updating cache", "MoveAppliances", typeof(SelectZoneViewModel).ToString());
                List<DirectZone> zones = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_SiteId}").Catch(Observable.Return(new List<DirectZone>()));
                // First throws if the source or target zone is not in the cached list (for
                // example, the empty list from Catch); the catch then returns false although the
                // API call has completed.
                DirectZone oldZone = zones.First(x => x.Id == _CurrentZoneId);
                DirectZone newZone = zones.First(x => x.Id == SelectedZone.Id);

                foreach (var id in _SelectedAppliances)
                {
                    // FirstOrDefault gives null for an id not found in the source zone, and the
                    // next line then throws into the catch.
                    var appliance = oldZone.DirectAppliances.FirstOrDefault(x => x.Id == id);
                    appliance.ZoneId = newZone.Id;
                    appliance.ZoneName = newZone.ZoneName;
                }

                // The target gains the moved appliance objects before the source is filtered; for
                // example, a source with A, B, C and selected A, C leaves the target with A and C
                // and the source with B.
                newZone.DirectAppliances.AddRange(oldZone.DirectAppliances.Where(x => _SelectedAppliances.Contains(x.Id)).ToList());
                oldZone.DirectAppliances = oldZone.DirectAppliances.Where(x => !_SelectedAppliances.Contains(x.Id)).ToList();

                // The whole list is written back under the same key that GetZonesAndAppliances
                // reads.
                await Akavache.BlobCache.LocalMachine.InsertObject<List<DirectZone>>($"Zones{_SiteId}", zones);

                result = true;


            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one also passes _SiteId to HandleError.
                this.HandleError(ex, "MoveAppliances", typeof(SelectZoneViewModel).ToString(), null, _SiteId);
            }
            return result;
        }
        /// <summary>
        /// Goes back without parameters, so the previous page gets no refresh flag.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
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
                    Logger.LogException(ex, "ExecuteCloseCommand", typeof(SelectZoneViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Only CopyScheduleTo has work here; in the other modes the switch matches nothing and the
        /// command just resets CanNavigate.
        /// </summary>
        private async void ExecuteSaveCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {

                    switch (_SelectZoneMode)
                    {
                        case SelectZoneMode.CopyScheduleTo:
                            // The ids of the ticked zones; if none are ticked, nothing is sent or
                            // shown.
                            var selectedZones = Zones.Where(x => x.IsSelected).Select(x => x.Id).ToList();
                            if (selectedZones.Count > 0)
                            {
                                UpdateScheduleForZonesRequest update = new UpdateScheduleForZonesRequest() { NewScheduleId = _SelectedSchedule.Id, SiteId = _SiteId, ZoneIds = selectedZones };

                                using (_dialogs.Loading(ElraLor.Resx.LanguageResources.Saving, null, null, true, MaskType.None))
                                {
                                    Logger.LogEvent($"Calling API to update schedule for zones", "ExecuteSaveCommand", typeof(SelectZoneViewModel).ToString());
                                    await _apiService.UpdateScheduleForZones(update);

                                    Logger.LogEvent($"Zone schedules updated in cloud - updating cache", "DeleteZone", typeof(SelectZoneViewModel).ToString());
                                    List<DirectZone> zones = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_SiteId}").Catch(Observable.Return(new List<DirectZone>()));
                                    // Only zones present in the cached list are updated; each gets
                                    // both the schedule id and the schedule object.
                                    var updatedZones = zones.Where(x => selectedZones.Contains(x.Id)).ToList();
                                    foreach (var zone in updatedZones)
                                    {
                                        zone.DirectZoneSetting.ScheduleId = _SelectedSchedule.Id;
                                        zone.DirectZoneSetting.DirectSchedule = _SelectedSchedule;
                                    }
                                    await Akavache.BlobCache.LocalMachine.InsertObject<List<DirectZone>>($"Zones{_SiteId}", zones);

                                    NavigationParameters param = new NavigationParameters();
                                    param.Add("scheduleName", _SelectedSchedule.ScheduleName);
                                    // The names shown on the success page come from the displayed
                                    // Zones, not from the cache.
                                    param.Add("zoneNames", Zones.Where(x => x.IsSelected).Select(x => x.ZoneName).ToList());
                                    await NavigationService.NavigateAsync("SetScheduleSuccess", param);
                                }

                            }
                            break;
                    }



                }
                catch (Exception ex)
                {
                    // Any failure, from the API call, the cache or navigation, is shown with
                    // ChangeZoneScheduleError.
                    this.HandleError(ex, "ExecuteSaveCommand", typeof(SelectZoneViewModel).ToString(), _dialogMessages.ChangeZoneScheduleError);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion
    }
}
