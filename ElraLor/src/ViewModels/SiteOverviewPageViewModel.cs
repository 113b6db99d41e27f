/*
 * Drives the site overview screen. It holds the chosen site, that site's zones sorted by name, and
 * summary flags derived from them, and it turns taps into modal or popup navigations. Zone lists
 * are read from the Akavache local cache under a key built from "Zones" and the site Id, and
 * GetZonesAndAppliances refreshes them from the API. Every list, whatever its source, reaches the
 * screen through UpdateDisplay on the main thread. Overrides arrive in one of two ways: as a
 * DialogOverride result passed back to OnNavigatedTo, or directly for button "1". Each one is
 * first written to the cache and shown, then sent to the API in a background task whose response
 * updates the cache and the display again. Every navigating command clears CanNavigate before
 * navigating and restores it in finally.
 */
using ElraLor.Resx;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Akavache;
using Xamarin.Essentials;
using Acr.UserDialogs;
using ElraLor.Model;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Configuration;
using ElraLor.Interfaces;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// State is scoped to one site at a time. Each cache key and API request below is built from
    /// SelectedSite.Id, so those paths throw, and the exception is logged, while no site is set.
    /// </summary>
    public class SiteOverviewPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Used for the zone fetch and the two override calls, each of which checks Connectivity
        /// for Internet access first.
        /// </summary>
        IAPIService _apiService;
        IConfiguration _configuration;

        /// <summary>
        /// Set from the "selectedSite" navigation parameter. OnNavigatedTo may replace it with the
        /// cached copy that has the same Id when asked to reload from the cache.
        /// </summary>
        DirectSite _SelectedSite;
        public DirectSite SelectedSite
        {
            get { return _SelectedSite; }
            set { SetProperty(ref _SelectedSite, value); }
        }

        /// <summary>
        /// Busy flag for zone refreshes. The fetch callbacks clear it on the main thread whether
        /// the fetch succeeds or fails.
        /// </summary>
        bool _IsRefreshing;
        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set { SetProperty(ref _IsRefreshing, value); }
        }

        /// <summary>
        /// Replaced as a whole by a new sorted collection instead of being edited in place. It is
        /// set to an empty collection when a site is picked from SelectSite or when a null list is
        /// displayed.
        /// </summary>
        ObservableCollection<DirectZone> _Zones;
        public ObservableCollection<DirectZone> Zones
        {
            get { return _Zones; }
            set { SetProperty(ref _Zones, value); }
        }

        /// <summary>
        /// Set when a zone is tapped or handed back under "selectedZone", passed on to
        /// ZoneOverviewPage, and cleared at the start of OnNavigatedTo.
        /// </summary>
        DirectZone _SelectedZone;
        public DirectZone SelectedZone
        {
            get { return _SelectedZone; }
            set { SetProperty(ref _SelectedZone, value); }
        }

        public ICommand RefreshZonesAndAppliancesCommand { get; set; }
        public ICommand ZoneSelectedCommand { get; set; }
        public ICommand SwitchSiteCommand { get; set; }
        public ICommand OpenAddSiteCommand { get; set; }
        public ICommand SiteSettingsCommand { get; set; }
        public ICommand AddProductZoneCommand { get; set; }
        public ICommand OpenOverridePopupCommand { get; set; }
        public ICommand OpenNowOverridePopupCommand { get; set; }

        /// <summary>
        /// True when the zone list is null or empty. OnNavigatedTo can set it early from the cached
        /// list, before the fetch result arrives.
        /// </summary>
        bool _HasNoZones;
        public bool HasNoZones
        {
            get { return _HasNoZones; }
            set { SetProperty(ref _HasNoZones, value); }
        }

        /// <summary>
        /// Computed in UpdateDisplay only when the zones hold at least one appliance. It is reset
        /// to false for a null list or on any error while it is computed.
        /// </summary>
        bool _AllZonesInSameMode;
        public bool AllZonesInSameMode
        {
            get { return _AllZonesInSameMode; }
            set { SetProperty(ref _AllZonesInSameMode, value); }
        }

        /// <summary>
        /// Mode that all zones are in, or -1 if zones have different modes
        /// </summary>
        int _AllZonesMode = -1;
        public int AllZonesMode
        {
            get { return _AllZonesMode; }
            set { SetProperty(ref _AllZonesMode, value); }
        }

        /// <summary>
        /// True when the zones hold at least one appliance in total. It gates the mode summary
        /// computed in UpdateDisplay.
        /// </summary>
        bool _AtLeastOneZoneHasAppliances = false;
        public bool AtLeastOneZoneHasAppliances
        {
            get { return _AtLeastOneZoneHasAppliances; }
            set { SetProperty(ref _AtLeastOneZoneHasAppliances, value); }
        }

        /// <summary>
        /// Set from the cached "Sites" list at the end of OnNavigatedTo.
        /// </summary>
        bool _HasMoreThanOneSite;
        public bool HasMoreThanOneSite
        {
            get { return _HasMoreThanOneSite; }
            set { SetProperty(ref _HasMoreThanOneSite, value); }
        }

        /// <summary>
        /// One-shot flag. GetZonesAndAppliancesFromServer sets it after each successful fetch,
        /// UpdateDisplay reads it, and the finally of ShowToastForConnectionState clears it. This
        /// ties the offline toast to a server fetch rather than to every display update.
        /// </summary>
        bool _ShowToastForConnectionState = false;

        public SiteOverviewPageViewModel(INavigationService navigationService, IAPIService apiService, IConfiguration configuration)
            : base(navigationService)
        {
            this._apiService = apiService;
            _configuration = configuration;

            // Every handler catches and logs its own exceptions. The async handlers are async
            // void, so an exception escaping them could not be observed by the command that
            // invoked them.
            RefreshZonesAndAppliancesCommand = new Command(ExecuteRefreshZonesAndAppliancesCommand);
            ZoneSelectedCommand = new Command(ExecuteZoneSelectedCommand);
            OpenAddSiteCommand = new Command(ExecuteOpenAddSite);
            AddProductZoneCommand = new Command(ExecuteAddProductZoneCommand);
            OpenOverridePopupCommand = new Command(ExecuteOpenOverridePopupCommand);
            OpenNowOverridePopupCommand = new Command(ExecuteOpenNowOverridePopupCommand);
            SwitchSiteCommand = new Command(ExecuteSwitchSiteCommand);
            SiteSettingsCommand = new Command(ExecuteSiteSettingsCommand);

            // Both values are set once here. The "ShowEnvironmentOverlay" preference falls back to
            // true when it has never been stored.
            Environment = _configuration.EnvironmentOverlay;
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }

        /// <summary>
        /// Opens AddEditSite modally with loadFromCache set to true. While that navigation is
        /// pending CanNavigate is false, so repeated taps do nothing.
        /// </summary>
        async void ExecuteOpenAddSite(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("loadFromCache", true);

                    await NavigationService.NavigateAsync("AddEditSite", param, useModalNavigation: true);
                }
                catch (Exception navigationException)
                {
                    Logger.LogException(navigationException, nameof(ExecuteOpenAddSite), typeof(SiteOverviewPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Hands the current SelectedSite object to SiteSettingsPage under the key "SelectedSite",
        /// which differs in case from the "selectedSite" key read in OnNavigatingTo.
        /// </summary>
        async void ExecuteSiteSettingsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("SelectedSite", SelectedSite);

                    await NavigationService.NavigateAsync("SiteSettingsPage", param, useModalNavigation: true);
                }
                catch (Exception navigationException)
                {
                    Logger.LogException(navigationException, nameof(ExecuteSiteSettingsCommand), typeof(SiteOverviewPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens SelectSite in SiteOverview mode with the current site's Id. When SelectedSite is
        /// null, reading the Id throws, the exception is logged and no navigation happens.
        /// </summary>
        async void ExecuteSwitchSiteCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("selectSiteMode", SelectSiteMode.SiteOverview);
                    param.Add("currentSiteId", SelectedSite.Id);

                    await NavigationService.NavigateAsync("SelectSite", param, useModalNavigation: true);
                }
                catch (Exception navigationException)
                {
                    Logger.LogException(navigationException, nameof(ExecuteSwitchSiteCommand), typeof(SiteOverviewPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// obj is the tapped button's string parameter. "1" applies ApplianceMode.Timer to the
        /// whole site at once. "2", "3" and "4" open the DialogOverride popup preset to Eco,
        /// Comfort or Away.
        /// </summary>
        async void ExecuteOpenOverridePopupCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A non-string parameter makes this cast throw, and a null one falls to the
                    // default case. Either way the exception is logged below and nothing is
                    // applied.
                    string buttonSelected = (string)obj;

                    if (buttonSelected == "1")
                    {
                        // No end date is passed, so OverrideDateTo is cleared to null on every
                        // cached zone that has a setting.
                        await ApplySiteOverride(ApplianceMode.Timer, null);
                    }
                    else
                    {
                        // This starting value only satisfies definite assignment. Each valid case
                        // overwrites it, and any other value throws.
                        OverrideMode modeToOverrideTo = OverrideMode.Eco;
                        switch (buttonSelected)
                        {
                            case "2":
                                modeToOverrideTo = OverrideMode.Eco;
                                break;
                            case "3":
                                modeToOverrideTo = OverrideMode.Comfort;
                                break;
                            case "4":
                                modeToOverrideTo = OverrideMode.Away;
                                break;
                            default:
                                throw new Exception("Invalid button selected: " + buttonSelected);
                        }

                        NavigationParameters param = new NavigationParameters();
                        param.Add("overrideMode", modeToOverrideTo);
                        param.Add("overridePopupMode", OverridePopupMode.SiteOverride);

                        // Not modal, unlike the page navigations in this class. OnNavigatedTo
                        // applies an "overridePopupResult" parameter when one arrives.
                        await NavigationService.NavigateAsync("DialogOverride", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenOverridePopupCommand), typeof(SiteOverviewPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// obj must be the zone's Guid boxed as an object. The unboxing cast throws on null or any
        /// other type, and the error is only logged. The popup opens for that zone with mode
        /// selection allowed.
        /// </summary>
        async void ExecuteOpenNowOverridePopupCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Guid zoneId = (Guid)obj;

                    NavigationParameters param = new NavigationParameters();
                    param.Add("zoneId", zoneId);
                    param.Add("allowModeSelection", true);
                    param.Add("overridePopupMode", OverridePopupMode.ZoneOverrride);


                    await NavigationService.NavigateAsync("DialogOverride", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenNowOverridePopupCommand), typeof(SiteOverviewPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens AddZoneAppliance modally for the current site. A null SelectedSite throws at the
        /// Id read, and the exception is logged.
        /// </summary>
        async void ExecuteAddProductZoneCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("siteId", SelectedSite.Id);

                    await NavigationService.NavigateAsync("AddZoneAppliance", param, useModalNavigation: true);
                }
                catch (Exception addZoneNavigation)
                {
                    Logger.LogException(addZoneNavigation, nameof(ExecuteAddProductZoneCommand), typeof(SiteOverviewPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// obj is expected to be the tapped DirectZone. Any other value makes SelectedZone null,
        /// and that null is still passed to ZoneOverviewPage.
        /// </summary>
        async void ExecuteZoneSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    //tapgesture reference is lost quickly, the delay is a workaround
                    using (_dialogs.Loading(LanguageResources.Loading, maskType: MaskType.Black))
                    {
                        // The loading mask stays up for this delay and for the whole modal
                        // navigation, because the using block disposes it only after NavigateAsync
                        // completes.
                        await Task.Delay(500);

                        SelectedZone = obj as DirectZone;
                        NavigationParameters param = new NavigationParameters();
                        param.Add("selectedZone", SelectedZone);

                        await NavigationService.NavigateAsync("ZoneOverviewPage", param, useModalNavigation: true);
                    }  
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteZoneSelectedCommand), typeof(SiteOverviewPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Runs before the page appears and acts only when "selectedSite" is present. It takes the
        /// site from that parameter and clears Zones when arriving from SelectSite, so the previous
        /// site's zones disappear until the new list arrives. When "selectedZone" is also present,
        /// it forwards straight to ZoneOverviewPage for that zone.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            try
            {
                if (parameters.ContainsKey("selectedSite"))
                {
                    this.SelectedSite = parameters.GetValue<DirectSite>("selectedSite");

                    if (parameters.ContainsKey("fromSelectSite"))
                    {
                        Zones = new ObservableCollection<DirectZone>();
                    }

                    if (parameters.ContainsKey("selectedZone"))
                    {
                        //Comes back from Zone Control Settings Page after remove the only zone in site
                        this.SelectedZone = parameters.GetValue<DirectZone>("selectedZone");

                        //navigate to zone overview page
                        NavigationParameters param = new NavigationParameters();
                        param.Add("selectedZone", SelectedZone);
                        await NavigationService.NavigateAsync("ZoneOverviewPage", param, useModalNavigation: true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatingTo), typeof(SiteOverviewPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Runs each time the page is shown, in a fixed order. It clears SelectedZone, may swap
        /// SelectedSite for its cached copy, publishes the site's time zone, may refresh zones,
        /// applies any returned override, then updates HasMoreThanOneSite. The cache reload, zone
        /// refresh and override steps each run only when their parameter key is present.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // Cleared on every arrival so an earlier selection does not linger when the page
                // is shown again.
                SelectedZone = null;

                // Reloads only when the flag is present and true and a site is already selected.
                // The cached copy replaces the site only if one with the same Id exists.
                if (parameters.ContainsKey("loadSiteFromCache") && SelectedSite != null)
                {
                    if (parameters.GetValue<bool>("loadSiteFromCache"))
                    {
                        // Observable.Catch turns a missing or unreadable "Sites" entry into an
                        // empty list, so a cache miss leaves SelectedSite unchanged instead of
                        // throwing.
                        List<DirectSite> cachedSites = await Observable.Catch(BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites"), Observable.Return(new List<DirectSite>()));
                        if (cachedSites == null) cachedSites = new List<DirectSite>();
                        DirectSite site = cachedSites.FirstOrDefault(x => x.Id == SelectedSite.Id);
                        if (site != null) SelectedSite = site;
                    }
                }
                // The times shown are in the time zone of the site on show, also after a switch
                // from SelectSite or an edit of the site's time zone.
                if (SelectedSite != null) App.TimeZoneForSelectedSite = SelectedSite.TimeZoneName;
                if (parameters.ContainsKey("refreshSite") && SelectedSite != null)
                {
                    // The cached zone list is read here only to decide what to show while the
                    // fetch below runs.
                    List<DirectZone> zones = await Observable.Catch(BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedSite.Id}"), Observable.Return(new List<DirectZone>()));

                    // Coming from a list selection with nothing cached turns on the refresh
                    // indicator. Otherwise HasNoZones follows the cached list; for example, two
                    // cached zones give false.
                    if (parameters.ContainsKey("fromListSelection") && (zones == null || zones.Count < 1))
                    {
                        Device.BeginInvokeOnMainThread(() => { IsRefreshing = true; });
                    }
                    else
                    {
                        HasNoZones = zones == null || zones.Count < 1;
                    }

                    // A forced fetch that is not awaited. The steps below run while it is in
                    // flight, and its subscription updates the display later.
                    GetZonesAndAppliances(true);
                }
                if (parameters.ContainsKey("overridePopupResult"))
                {
                    OverridePopupResult overrideResult = parameters.GetValue<OverridePopupResult>("overridePopupResult");

                    // SiteOverride results apply to the whole site. Any other popup mode is
                    // treated as a zone override using the returned ZoneId.
                    if(overrideResult.OverridePopupMode == OverridePopupMode.SiteOverride)
                    {
                        await ApplySiteOverride(overrideResult.Mode, overrideResult.OverrideDateTo);
                    }
                    else
                    {
                        await ApplyZoneOverride(overrideResult.ZoneId, overrideResult.Mode, overrideResult.OverrideDateTo);
                    }
                }

                try
                {
                    // Try and get the site names. If it fails, it's no big deal.
                    List<DirectSite> cachedSites = await Observable.Catch(BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites"), Observable.Return(new List<DirectSite>()));
                    // Only a count above one sets the flag; a single cached site leaves it as it
                    // was.
                    if (cachedSites != null && cachedSites.Count > 1) HasMoreThanOneSite = true;
                }
                catch { }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => { IsRefreshing = false; });
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(SiteOverviewPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Applies one mode and end date to every zone of the site, first in the cache and on
        /// screen, then on the server in a background task. Without Internet it returns at once and
        /// changes nothing. The method completes before the API call does, and the cached change is
        /// not undone when that call fails.
        /// </summary>
        async Task ApplySiteOverride(ApplianceMode mode, DateTime? overrideEndDate)
        {
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet) return;

                List<DirectZone> cachedZones = await Observable.Catch(BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedSite.Id}"), Observable.Return(new List<DirectZone>()));
                if (cachedZones != null)
                {
                    foreach (DirectZone zone in cachedZones)
                    {
                        if (zone.DirectZoneSetting != null)
                        {
                            // The mode is stored as its short value, the same type that
                            // UpdateDisplay compares. Zones without a DirectZoneSetting are
                            // skipped.
                            zone.DirectZoneSetting.CurrentMode = (short)mode;
                            zone.DirectZoneSetting.OverrideDateTo = overrideEndDate;
                        }
                    }

                    // Writing the list back under the same key lets later cache reads see the new
                    // mode before the server answers.
                    await BlobCache.LocalMachine.InsertObject($"Zones{SelectedSite.Id}", cachedZones);
                }

                UpdateDisplay(cachedZones);

                // Not awaited, and t is never observed, so the lambda catches and logs its own
                // errors.
                var t = Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        Logger.LogEvent("Calling API to apply site override: mode:" + mode, nameof(ApplySiteOverride), typeof(SiteOverviewPageViewModel).ToString());
                        var response = await _apiService.ApplySiteOverride(new SiteOverrideRequest() { SiteId = SelectedSite.Id, Mode = (short)mode, OverrideDateTo = overrideEndDate });

                        // The API response goes through the shared response method, and the list
                        // it returns is what the display shows next.
                        List<DirectZone> updatedZonesAndAppliances = await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(response);

                        Device.BeginInvokeOnMainThread(() => { UpdateDisplay(updatedZonesAndAppliances); });
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, nameof(ApplySiteOverride), typeof(SiteOverviewPageViewModel).ToString());
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ApplySiteOverride), typeof(SiteOverviewPageViewModel).ToString());
            }
        }

        /// <summary>
        /// The same cache-first, then server sequence as ApplySiteOverride, limited to the zone
        /// matching zoneId. The response is handled with true and the zone Id.
        /// </summary>
        async Task ApplyZoneOverride(Guid zoneId, ApplianceMode mode, DateTime? overrideEndDate)
        {
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet) return;

                List<DirectZone> cachedZones = await Observable.Catch(BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedSite.Id}"), Observable.Return(new List<DirectZone>()));
                if (cachedZones != null)
                {
                    // An unknown zoneId leaves every zone untouched, yet the list is still written
                    // back and displayed again.
                    DirectZone zone = cachedZones.FirstOrDefault(x => x.Id == zoneId);
                    if (zone != null)
                    {
                        if (zone.DirectZoneSetting != null)
                        {
                            zone.DirectZoneSetting.CurrentMode = (short)mode;
                            zone.DirectZoneSetting.OverrideDateTo = overrideEndDate;
                        }
                    }

                    await BlobCache.LocalMachine.InsertObject($"Zones{SelectedSite.Id}", cachedZones);
                }

                UpdateDisplay(cachedZones);

                var t = Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        Logger.LogEvent("Calling API to apply zone override: mode:" + mode, nameof(ApplyZoneOverride), typeof(SiteOverviewPageViewModel).ToString());
                        var response = await _apiService.ApplyZoneOverride(new ZoneOverrideRequest() { SiteId = SelectedSite.Id, ZoneId = zoneId, Mode = (short)mode, OverrideDateTo = overrideEndDate });

                        List<DirectZone> updatedZonesAndAppliances = await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(response, true, zoneId);

                        // Called directly from the background task; UpdateDisplay moves its own
                        // work onto the main thread.
                        UpdateDisplay(updatedZonesAndAppliances);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, nameof(ApplyZoneOverride), typeof(SiteOverviewPageViewModel).ToString());
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ApplyZoneOverride), typeof(SiteOverviewPageViewModel).ToString());
            }
        }


        /// <summary>
        /// Uses Akavache GetAndFetchLatest on the site's zone key. It emits the cached list if one
        /// exists. If the predicate calls the data stale, it then fetches, stores the result under
        /// the same key and emits that too, so the subscriber can run twice.
        /// </summary>
        void GetZonesAndAppliances(bool force = false)
        {
            try
            {
                IBlobCache cache = BlobCache.LocalMachine;
                cache.GetAndFetchLatest($"Zones{SelectedSite.Id}", async () =>
                {
                    return await GetZonesAndAppliancesFromServer();
                }, offset =>
                {
                    TimeSpan elapsed = DateTimeOffset.Now - offset;
                    // Data is stale when force is set or when it is older than 24 hours. For
                    // example, data cached 30 hours ago gives 30 > 24 and a fetch, while data
                    // cached 2 hours ago gives none. Every call in this class passes true, so a
                    // fetch is always attempted.
                    bool dataIsStale = force || elapsed > new TimeSpan(24, 0, 0);
                    return dataIsStale;
                }).Subscribe(zonesAndAppliances =>
                {
                    UpdateDisplay(zonesAndAppliances);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsRefreshing = false;
                    });

                }, err =>
                {
                    // Fetch errors arrive here, including the NoInternetException from
                    // GetZonesAndAppliancesFromServer. Any cached emission has already gone to
                    // UpdateDisplay.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsRefreshing = false;
                    });

                    HandleError(err, nameof(GetZonesAndAppliances), typeof(SiteOverviewPageViewModel).ToString());
                });
            }
            catch (Exception ex)
            {

                // Catches only errors thrown while the pipeline is being built, such as a null
                // SelectedSite when the key is formed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshing = false;
                });

                Logger.LogException(ex, nameof(GetZonesAndAppliances), typeof(SiteOverviewPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Takes zone lists from the cache, the server and both override paths. All of its work
        /// runs inside BeginInvokeOnMainThread, so callers on any thread change the bound
        /// properties on the UI thread.
        /// </summary>
        void UpdateDisplay(List<DirectZone> zonesAndAppliances)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                HasNoZones = zonesAndAppliances == null || zonesAndAppliances.Count < 1;

                if (zonesAndAppliances != null)
                {
                    Zones = new ObservableCollection<DirectZone>(zonesAndAppliances.OrderBy(x => x.ZoneName));
                    // Shows the offline toast once after a server fetch, counting over the Zones
                    // collection just set.
                    if (_ShowToastForConnectionState) ShowToastForConnectionState();

                    try
                    {
                        // Flattens all appliance lists into one. A zone whose DirectAppliances is
                        // null makes this throw, and the catch then reports mixed modes.
                        AtLeastOneZoneHasAppliances = zonesAndAppliances.SelectMany(x => x.DirectAppliances).Count() > 0;
                        if (AtLeastOneZoneHasAppliances)
                        {
                            List<DirectZoneSetting> zoneSettings = zonesAndAppliances.Select(x => x.DirectZoneSetting).ToList();
                            // First cannot meet an empty list here, because at least one appliance
                            // implies at least one zone.
                            var firstSetting = zoneSettings.First();

                            // For example, modes 2, 2, 2 give true and AllZonesMode 2, while modes
                            // 2 and 3 give false and -1. A zone without a DirectZoneSetting throws
                            // on CurrentMode and is handled by the catch.
                            AllZonesInSameMode = zoneSettings.All(s => s.CurrentMode == firstSetting.CurrentMode);

                            if (AllZonesInSameMode)
                            {
                                AllZonesMode = firstSetting.CurrentMode;
                            }
                            else
                            {
                                AllZonesMode = -1;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, nameof(UpdateDisplay), typeof(SiteOverviewPageViewModel).ToString());

                        AllZonesInSameMode = false;
                        AllZonesMode = -1;
                    }

                }
                else
                {
                    this.Zones = new ObservableCollection<DirectZone>();

                    AllZonesInSameMode = false;
                    AllZonesMode = -1;
                }
            });
        }

        /// <summary>
        /// Counts disconnected appliances across the displayed Zones. Exactly one uses
        /// HeaterIsOffline. More than one uses XHeatersAreOffline formatted with the count, so 3
        /// gives that text with 3. Zero shows nothing. The finally clears the flag even when
        /// counting throws, so the toast is tried only once per fetch.
        /// </summary>
        void ShowToastForConnectionState()
        {
            try
            {
                var offlineAppliancesCount = Zones.SelectMany(x => x.DirectAppliances.Where(a => !a.IsConnected)).Count();
                if (offlineAppliancesCount > 0)
                {
                    ShowToastMessage(offlineAppliancesCount == 1 ? ElraLor.Resx.LanguageResources.HeaterIsOffline : string.Format(ElraLor.Resx.LanguageResources.XHeatersAreOffline, offlineAppliancesCount), 5000, "ic_small_danger_white");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ShowToastForConnectionState), typeof(SiteOverviewPageViewModel).ToString());
            }
            finally
            {
                _ShowToastForConnectionState = false;
            }
        }

        /// <summary>
        /// Runs as the fetch function inside GetAndFetchLatest. Without Internet it throws
        /// NoInternetException, which reaches that subscription's error handler and clears the
        /// refresh indicator. On success it arms the toast flag before returning, so the display of
        /// this list reports offline heaters.
        /// </summary>
        public async Task<List<DirectZone>> GetZonesAndAppliancesFromServer()
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                throw new ElraLor.Common.Utils.NoInternetException("No internet");

            Logger.LogEvent("Calling API to get zones for site", nameof(GetZonesAndAppliancesFromServer), typeof(SiteOverviewPageViewModel).ToString());
            List<DirectZone> zones = await _apiService.GetZonesForSite(SelectedSite.Id);
            _ShowToastForConnectionState = true;
            return zones;
        }

        /// <summary>
        /// Sets IsRefreshing and starts a forced fetch. GetZonesAndAppliances returns as soon as it
        /// has subscribed, so the finally below runs before the fetch completes.
        /// </summary>
        public void ExecuteRefreshZonesAndAppliancesCommand(object obj)
        {
            try
            {
                IsRefreshing = true;
                GetZonesAndAppliances(true);
            }
            catch (Exception ex)
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshing = false;
                });

                Logger.LogException(ex, nameof(ExecuteRefreshZonesAndAppliancesCommand), typeof(SiteOverviewPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Fetches the current site's zones again whenever the app resumes, with force set so the
        /// age of the cached data is ignored.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            try
            {
                GetZonesAndAppliances(true);
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(OnResume), typeof(SiteOverviewPageViewModel).ToString());
            }
        }
    }
}
