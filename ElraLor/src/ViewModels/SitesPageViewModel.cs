/*
 * Drives the sites tab: it keeps a name-sorted list of sites, a flag for the empty state and a
 * refresh indicator, and turns taps into Prism navigations to the overview, settings and add-site
 * pages. When the tab becomes active, or the app resumes on iOS, GetSites asks Akavache for the
 * cached "Sites" list and, through GetSitesFromServer and the API service, a fresh one. It
 * replaces Sites on the main thread each time a list arrives. The inherited CanNavigate flag
 * guards the tap commands so a second tap is ignored while a navigation is in flight. Destroy
 * detaches the activity handlers that the constructor attaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Prism.Navigation;
using Akavache;
using System.Reactive.Linq;
using Xamarin.Forms;
using System.Windows.Input;
using Prism.Services;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Syncfusion.Licensing;
using Prism.AppModel;
using FFImageLoading.Forms;
using ElraLor.Common.Utils;
using ElraLor.Configuration;
using ElraLor.Interfaces;
using ElraLor.Model;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// Extends TabBaseViewModel so that it receives IsActiveChanged when its tab is shown or
    /// hidden.
    /// </summary>
    class SitesPageViewModel : TabBaseViewModel
    {
        IConfiguration _configuration;
        IAPIService _apiService;
        ObservableCollection<DirectSite> _Sites;

        DirectSite _SelectedSite;
        bool _IsRefreshing = false;
        /// <summary>
        /// True when the last list received was null or empty. It is set both by the cache check on
        /// activation and by each result from GetSites.
        /// </summary>
        bool _HasNoSites;

        public ICommand OpenSiteSettingsCommand { get; set; }
        public ICommand OpenAddSiteCommand { get; set; }
        public ICommand SiteSelectedCommand { get; set; }
        public ICommand RefreshSitesCommand { get; set; }

        public ObservableCollection<DirectSite> Sites
        {
            get { return _Sites; }
            set { SetProperty(ref _Sites, value); }
        }

        public DirectSite SelectedSite
        {
            get { return _SelectedSite; }
            set { SetProperty(ref _SelectedSite, value); }
        }

        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set { SetProperty(ref _IsRefreshing, value); }
        }

        public bool HasNoSites
        {
            get { return _HasNoSites; }
            set { SetProperty(ref _HasNoSites, value); }
        }

        public SitesPageViewModel(INavigationService navigationService, IAPIService apiService, IConfiguration configuration) : base(navigationService)
        {
            _apiService = apiService;
            _configuration = configuration;

            OpenSiteSettingsCommand = new Command(ExecuteOpenSiteSettingsCommand);
            OpenAddSiteCommand = new Command(ExecuteOpenAddSite);
            RefreshSitesCommand = new Command(ExecuteRefreshSitesCommand);
            SiteSelectedCommand = new Command(ExecuteSiteSelectedCommand);

            // Both handlers run on every IsActive change, in either direction; each checks
            // IsActive itself, so HandleIsActiveTrue does its work only when the tab becomes
            // active.
            IsActiveChanged += HandleIsActiveTrue;
            IsActiveChanged += HandleIsActiveFalse;
            Environment = _configuration.EnvironmentOverlay;
            // Defaults to true when the preference has never been stored.
            EnvironmentVisible = Xamarin.Essentials.Preferences.Get("ShowEnvironmentOverlay", true);
        }

        private async void HandleIsActiveTrue(object sender, EventArgs args)
        {                    
                if (IsActive)
                {
                    try
                    {
                        SelectedSite = null;  // because this stops the screen remembering what we were last looking at

                        // Reads the cached list only to set HasNoSites quickly. Any error from the
                        // cache, such as the key not existing yet, becomes an empty list, so a
                        // first run shows the empty state until the fetch answers.
                        var sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites")
                                      .Catch(Observable.Return(new List<DirectSite>()));

                        HasNoSites = sites == null || sites.Count < 1;

                        // Forces a server fetch on every activation. The result arrives later
                        // through the subscription in GetSites, so this method does not wait for
                        // it.
                        GetSites(true);
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e, nameof(HandleIsActiveTrue), typeof(SitesPageViewModel).ToString(), "");
                    }
                    finally
                    {
                        // Runs even when the cache read throws, so a refresh indicator left on is
                        // cleared.
                        IsRefreshing = false;
                    }
                }
        }
     
        private void HandleIsActiveFalse(object sender, EventArgs args)
        {
            if (IsActive)
            {
                
            }
        }

        /// <summary>
        /// Opens the overview straight away when the incoming parameters carry a site with a
        /// non-empty Id. It passes fromListSelection as false to set this path apart from a tap,
        /// and forwards a zone if one was supplied.
        /// </summary>
        public async override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("selectedSite"))
                {
                    SelectedSite = parameters.GetValue<DirectSite>("selectedSite");
                    var selectedZone = parameters.ContainsKey("selectedZone") ? parameters.GetValue<DirectZone>("selectedZone") : null;
                    
                    if (SelectedSite != null && SelectedSite.Id != Guid.Empty)
                    {
                        await NavigateToOverviewPage(SelectedSite, false, selectedZone);
                    }
                    
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(OnNavigatingTo), typeof(SitesPageViewModel).ToString());
            }
        }

        public override void Destroy()
        {
            // Detaching both handlers stops the IsActiveChanged event from holding this instance
            // after the page is torn down.
            IsActiveChanged -= HandleIsActiveTrue;
            IsActiveChanged -= HandleIsActiveFalse;
        }

        async void ExecuteOpenSiteSettingsCommand(object obj)
        {
            // CanNavigate is cleared before the await and restored in finally, so a second tap
            // during navigation is ignored and a failed navigation does not lock out later taps.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // If the command parameter is not a DirectSite, SelectedSite becomes null and
                    // the Clone call throws; the catch logs it and no navigation happens.
                    SelectedSite = obj as DirectSite;
                    var param = new NavigationParameters
                    {
                        { "SelectedSite", SelectedSite.Clone()}
                    };
                    await NavigationService.NavigateAsync("SiteSettingsPage", param, useModalNavigation: true);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, nameof(ExecuteOpenSiteSettingsCommand), typeof(SitesPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        async void ExecuteSiteSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    this.SelectedSite = obj as DirectSite;
                    await NavigateToOverviewPage(this.SelectedSite, true);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, nameof(ExecuteSiteSelectedCommand), typeof(SitesPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Every failure here is logged and swallowed, so the callers' own catch blocks never see
        /// errors raised inside.
        /// </summary>
        async Task NavigateToOverviewPage(DirectSite selectedSite, bool fromListSelection, DirectZone selectedZone = null)
        {
            try
            {
                var param = new NavigationParameters
                                {
                                    { "selectedSite", selectedSite},
                                    { "fromListSelection", fromListSelection},
                                    { "refreshSite", true},
                                };

                // The zone key is added only when a zone exists, so the receiving page can use
                // ContainsKey to tell whether one was given.
                if (selectedZone != null)
                {
                    param.Add("selectedZone", selectedZone);
                }

                App.TimeZoneForSelectedSite = selectedSite.TimeZoneName;

                await NavigationService.NavigateAsync("SiteOverviewPage", param, useModalNavigation: false);
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(NavigateToOverviewPage), typeof(SitesPageViewModel).ToString());
            }
        }

        async void ExecuteOpenAddSite(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        { "loadFromCache", true}
                    };
                    await NavigationService.NavigateAsync("AddEditSite", param, useModalNavigation: true);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, nameof(ExecuteOpenAddSite), typeof(SitesPageViewModel).ToString());
                }
                finally
                {
                   CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Akavache's GetAndFetchLatest emits the cached list if one exists. When the predicate
        /// returns true it also emits the server list and stores it under the same key, so the
        /// subscriber can run twice per call.
        /// </summary>
        private void GetSites(bool force = false)
        {
            var blob = BlobCache.LocalMachine;
            try
            {
                blob.GetAndFetchLatest("Sites", GetSitesFromServer,
                                      offset =>
                                      {
                                          // The predicate gets the time the cached entry was
                                          // stored. For example, an entry stored 25 hours ago
                                          // gives an elapsed time above 24 hours and is fetched,
                                          // while one stored 3 hours ago is not, unless force is
                                          // true. Every caller in this class passes true.
                                          var elapsed = DateTimeOffset.Now - offset;
                                          var expired = force || elapsed > new TimeSpan(24, 0, 0);

                                          return expired;
                    
                                      }
                                      )
                    .Subscribe(sites => Device.BeginInvokeOnMainThread(() =>
                     {
                         // Runs on the main thread because Sites and HasNoSites are bound to the
                         // UI; a null result becomes an empty collection rather than leaving Sites
                         // null.
                         HasNoSites = sites == null || sites.Count < 1;

                         if (sites != null)
                         {

                             // A new collection is assigned instead of editing the old one, so the
                             // setter raises a single change notification for the whole list.
                             Sites = new ObservableCollection<DirectSite>(sites.OrderBy(x => x.Name));

                         }
                         else
                         {
                             Sites = new ObservableCollection<DirectSite>();
                         }

                     }),
                     err => HandleError(err, nameof(GetSites), typeof(SitesPageViewModel).ToString()));
            }
            catch (Exception e)
            {
                // Only failures while setting up the call land here. Errors from the cache or the
                // fetch arrive through the subscription's error callback, which passes them to
                // HandleError.
                Logger.LogException(e, nameof(GetSites), typeof(SitesPageViewModel).ToString(), "");
            }
        }

        public async Task<List<DirectSite>> GetSitesFromServer()
        {
            // Any state other than full internet access, including constrained or local-only
            // access, throws; GetAndFetchLatest passes that exception to the error callback in
            // GetSites.
            if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            Logger.LogEvent("Calling API to get sites", nameof(GetSitesFromServer), typeof(SitesPageViewModel).ToString());

            return await _apiService.GetSites();
        }

        public void ExecuteRefreshSitesCommand(object obj)
        {
            try
            {
                // GetSites returns once the subscription is set up, so the finally below clears
                // IsRefreshing before the fetched list arrives.
                IsRefreshing = true;
                GetSites(true);
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(ExecuteRefreshSitesCommand), typeof(SitesPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }
        
        public override void OnResume()
        {
            base.OnResume();
            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                    GetSites(true);  // The main timer doesn't tick when the app was put to sleep or hidden, so force refreshes when we get focus back.
            }
            catch (Exception e)
            {
                HandleError(e, nameof(OnResume), typeof(SitesPageViewModel).ToString());
            }
        }
    }
}
