/*
 * Lets the user pick a site, then routes the choice to the next step of one of several flows: user
 * invitation, site overview, adding a schedule, applying a schedule to zones or copying a
 * schedule. OnNavigatingTo reads the mode and sets the page text before the page shows.
 * OnNavigatedTo starts loading the site list and, in user mode, acts on an invitation result
 * passed back from a later page. Sites come from the Akavache local cache and are refreshed from
 * the API, filtered by mode and sorted before binding. Tapping a site runs the command that builds
 * mode-specific navigation parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using Prism.AppModel;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// View model for the site picker; the mode and selected schedule captured during navigation
    /// drive both list filtering and where a tap navigates.
    /// </summary>
    public class SelectSiteViewModel : BaseViewModel
	{
		private readonly DialogMessages _dialogMessages;
        private readonly IAPIService _apiService;

        /// <summary>
        /// Bound to a site tap; the command parameter must be a DirectSite, because it is cast
        /// without a check.
        /// </summary>
        public ICommand SiteSelectedCommand { get; set; }
        public ICommand BackCommand { get; set; }

        private ObservableCollection<DirectSite> _Sites;
        public ObservableCollection<DirectSite> Sites
        {
            get { return _Sites; }
            set { SetProperty(ref _Sites, value); }
        }

        private DirectSite _SelectedSite;
        public DirectSite SelectedSite
        {
            get { return _SelectedSite; }
            set { SetProperty(ref _SelectedSite, value); }
        }

        private string _Title;
        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        private string _Subtitle;
        public string Subtitle
        {
            get { return _Subtitle; }
            set { SetProperty(ref _Subtitle, value); }
        }

        private bool _IsRefreshing;
        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set { SetProperty(ref _IsRefreshing, value); }
        }

        /// <summary>
        /// Starts visible; only the two schedule-applying modes hide it.
        /// </summary>
        private bool _ShowBackButton = true;
        public bool ShowBackButton
        {
            get { return _ShowBackButton; }
            set { SetProperty(ref _ShowBackButton, value); }
        }

        private bool _ShowCloseButton = true;
        public bool ShowCloseButton
        {
            get { return _ShowCloseButton; }
            set { SetProperty(ref _ShowCloseButton, value); }
        }

        /// <summary>
        /// Set only when a non-null list arrives; stays true when filtering removes every site, for
        /// example user mode with no "Primary" sites.
        /// </summary>
        private bool _HasNoSites;
        public bool HasNoSites
        {
            get { return _HasNoSites; }
            set { SetProperty(ref _HasNoSites, value); }
        }

        /// <summary>
        /// True whenever at least one site survives filtering; on a null result it keeps its
        /// previous value.
        /// </summary>
        private bool _ShowTitle;
        public bool ShowTitle
        {
            get { return _ShowTitle; }
            set { SetProperty(ref _ShowTitle, value); }
        }

        /// <summary>
        /// Set from the "selectSiteMode" parameter; if that key is absent, it keeps the enum's
        /// default value, and no list load starts.
        /// </summary>
        private SelectSiteMode _SelectSiteMode;
        /// <summary>
        /// Filled only in ApplyScheduleTo and CopyScheduleTo modes and forwarded unchanged to the
        /// next page.
        /// </summary>
        private DirectSchedule _SelectedSchedule;
        /// <summary>
        /// Guid.Empty, the default, means no site is excluded from the list; otherwise that site is
        /// hidden so the user can't reselect the one already shown.
        /// </summary>
        private Guid _CurrentSiteId;

        public SelectSiteViewModel(INavigationService navigationService,
                                   IAPIService apiService,
                                   DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            
            SiteSelectedCommand = new Command(ExecuteSiteSelectedCommand);
            BackCommand = new Command(ExecuteBackCommand);
        }

        /// <summary>
        /// Runs before the page appears, so the title, subtitle and button flags are already set
        /// when the view first binds; an unknown mode leaves them unchanged.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            if (parameters.ContainsKey("selectSiteMode"))
            {
                _SelectSiteMode = parameters.GetValue<SelectSiteMode>("selectSiteMode");

                switch (_SelectSiteMode)
                {
                    case SelectSiteMode.User:
                        {
                            Title = Resx.LanguageResources.InviteUser;
                            Subtitle = Resx.LanguageResources.PleaseSelectTheSiteToAddTheUserTo;
                            break;
                        }
                    case SelectSiteMode.SiteOverview:
                        {
                            Title = Resx.LanguageResources.SelectSite;
                            Subtitle = Resx.LanguageResources.SelectTheSiteYouWantToView;
                            // The current site id is optional here; without it every site is
                            // listed.
                            if (parameters.ContainsKey("currentSiteId"))
                            {
                                _CurrentSiteId = parameters.GetValue<Guid>("currentSiteId");
                            }

                            break;
                        }
                    case SelectSiteMode.Schedule:
                        {
                            Title = Resx.LanguageResources.SelectSite;
                            Subtitle = Resx.LanguageResources.SelectTheSiteYouWantToAddAScheduleTo;
                            break;
                        }
                    case SelectSiteMode.ApplyScheduleTo:
                        {
                            Title = Resx.LanguageResources.SetScheduleForZones;
                            Subtitle = Resx.LanguageResources.FirstSelectTheSite;
                            // Read without a key check; if the key is missing, Prism returns the
                            // type's default, so the later copy flow would get a null schedule.
                            _SelectedSchedule = parameters.GetValue<DirectSchedule>("selectedSchedule");
                            ShowBackButton = false;
                            ShowCloseButton = true;
                            break;
                        }
                    case SelectSiteMode.CopyScheduleTo:
                        {
                            Title = Resx.LanguageResources.CopySchedule;
                            Subtitle = Resx.LanguageResources.FirstSelectTheSiteCopySchedule;
                            _SelectedSchedule = parameters.GetValue<DirectSchedule>("selectedSchedule");
                            ShowBackButton = false;
                            ShowCloseButton = true;
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Handles both the first arrival, when the mode parameter is present, and a return from a
        /// later page carrying "siteInvitationResult", when only the stored mode is known; async
        /// void, so every failure must be caught here.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
			base.OnNavigatedTo(parameters);

            try
            {
                base.OnNavigatedTo(parameters);

                if (parameters.ContainsKey("selectSiteMode"))
                {
                    // Set before the load so the refresh indicator shows at once; GetSites clears
                    // it on success, on error and on a setup exception.
                    IsRefreshing = true;
                    // Not awaited: GetSites subscribes and returns, and the list fills in later on
                    // the main thread; force is true, so the cached list shows first and a server
                    // fetch always follows.
                    GetSites(true);
                }

                if (_SelectSiteMode == SelectSiteMode.User)
                {
                    if (parameters.ContainsKey("siteInvitationResult"))
                    {
                        var siteInvitationResult = parameters.GetValue<int>("siteInvitationResult");
                        // The result is passed as an int and compared against the
                        // SiteInvitationResult values; any value not listed falls through
                        // silently.
                        switch (siteInvitationResult)
                        {
                            case (int)SiteInvitationResult.Successful:
                                {
                                    // On success, the picker leaves itself and asks the previous
                                    // page to reload its users through the "loadUsers" flag.
                                    var usersparam = new NavigationParameters();
                                    usersparam.Add("loadUsers", true);

                                    await NavigationService.GoBackAsync(usersparam);
                                    break;
                                }
                            case (int)SiteInvitationResult.Unsuccessful:
                                {
                                    await ShowDialogMessage(_dialogMessages.AddUser_ErrorOccurred, true);
                                    break;
                                }
                            case (int)SiteInvitationResult.UserTriedToInviteSelf:
                                {
                                    await ShowDialogMessage(_dialogMessages.AddUser_YouAlreadyHaveAccess, true);
                                    break;
                                }
                            case (int)SiteInvitationResult.UserAlreadyInvited:
                                {
                                    await ShowDialogMessage(_dialogMessages.AddUser_InviteAlreadyPending, true);
                                    break;
                                }
                            case (int)SiteInvitationResult.UserAlreadyHasAccess:
                                {
                                    await ShowDialogMessage(_dialogMessages.AddUser_UserAlreadyHasAccess, true);
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(SelectSiteViewModel).ToString());
            }
        }

        /// <summary>
        /// Uses Akavache GetAndFetchLatest on key "Sites": the cached list, if any, is delivered
        /// first, and then, if the predicate allows, the server list, which is also written back to
        /// the cache, so the subscriber can run twice.
        /// </summary>
        void GetSites(bool force = false)
        {
            var blobCache = BlobCache.LocalMachine;
            try
            {
                blobCache.GetAndFetchLatest("Sites",
                    async () => await GetSitesFromServer(),
                    offset =>
                    {
                        // Offset is when the cached entry was stored; for example, an entry 30
                        // hours old gives 30h > 24h and fetches, while one 2 hours old fetches
                        // only when force is true.
                        var elapsed = DateTimeOffset.Now - offset;
                        var elapseMinimumTimespan = new TimeSpan(24, 0, 0);
                        var fetch = force || elapsed > elapseMinimumTimespan;

                        return fetch;
                    })
                .Subscribe(sites => Device.BeginInvokeOnMainThread(() =>
                {
                    if (sites != null)
                    {
						switch (_SelectSiteMode)
						{
							case SelectSiteMode.User:
								{
									// In user mode, only sites where the user's role is "Primary"
									// can take invitations; other modes show every site.
									sites = sites.Where(h => h.RoleName == "Primary")?.ToList();
                                    break;
								}
							default:
								break;
						}
                     
                        // Filtering happens on each delivery, so both the cached and the fresh
                        // list drop the current site; with sites A, B, C and current B, the list
                        // shows A and C.
                        if (_CurrentSiteId != Guid.Empty)
						{
							sites = sites.Where(x => x.Id != _CurrentSiteId)?.ToList();
						}

                        HasNoSites = sites == null || sites.Count < 1;

                        ShowTitle = sites.Count > 0;
                        // A new collection is assigned instead of editing the old one, so the
                        // property change notifies the view once per delivery; names sort
                        // ascending.
                        Sites = new ObservableCollection<DirectSite>(sites.OrderBy(x => x.Name));
					}
                    else
					{
                        Sites = new ObservableCollection<DirectSite>();
					}

                    IsRefreshing = false;
                }),
                err =>
				{
                    IsRefreshing = false;
                    HandleError(err, "GetSites", typeof(SelectSiteViewModel).ToString());
                });
            }
            catch (Exception ex)
            {
                IsRefreshing = false;
                Logger.LogException(ex, "GetSites", typeof(SelectSiteViewModel).ToString());
            }
        }

        /// <summary>
        /// Runs as the cache's fetch function; it checks connectivity first so an offline device
        /// fails fast with NoInternetException instead of calling the API.
        /// </summary>
        public async Task<List<DirectSite>> GetSitesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent("Calling API to get sites", "GetSitesFromServer", typeof(SelectSiteViewModel).ToString());
            var sites = await _apiService.GetSites();
            return sites;
        }

        /// <summary>
        /// CanNavigate blocks repeated taps while one navigation is in progress; finally reopens it
        /// even if navigation throws.
        /// </summary>
        private async void ExecuteSiteSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var site = (DirectSite)obj;

                    switch (_SelectSiteMode)
                    {
                        case SelectSiteMode.User:

                            // Starts an invitation that holds only the site id; the email page
                            // fills in the rest and later returns a siteInvitationResult that
                            // OnNavigatedTo handles.
                            var param = new NavigationParameters();
                            param.Add("siteInvitation", new DirectSiteInvitation { SiteId = site.Id });

                            await NavigationService.NavigateAsync("DialogEmailAddressInput", param);
                            break;

                        case SelectSiteMode.Schedule:

                            var scheduleParam = new NavigationParameters();
                            scheduleParam.Add("siteId", site.Id);

                            await NavigationService.NavigateAsync("AddSchedule", scheduleParam);

                            break;

                        case SelectSiteMode.SiteOverview:

                            // Returns the chosen site to the overview page instead of opening a
                            // new page; the two flags tell that page where the choice came from
                            // and to reload the site.
                            var siteOverviewParam = new NavigationParameters();
							siteOverviewParam.Add("selectedSite", site);
							siteOverviewParam.Add("fromSelectSite", true);
							siteOverviewParam.Add("refreshSite", true);

                            await NavigationService.GoBackAsync(siteOverviewParam);

                            break;

                        case SelectSiteMode.ApplyScheduleTo:

                            // The zone picker receives SelectZoneMode.CopyScheduleTo plus the
                            // whole schedule object, along with the chosen site's id.
                            var copyScheduleToParam = new NavigationParameters();
                            copyScheduleToParam.Add("siteId", site.Id);
                            copyScheduleToParam.Add("selectZoneMode", SelectZoneMode.CopyScheduleTo);
                            copyScheduleToParam.Add("selectedSchedule", _SelectedSchedule);

                            await NavigationService.NavigateAsync("SelectZone", copyScheduleToParam);
                            break;

                        case SelectSiteMode.CopyScheduleTo:

                            // Unlike the apply flow, only the schedule's Id is forwarded; the
                            // schedule picker is told to copy onto other schedules at the chosen
                            // site.
                            var overwriteScheduleParam = new NavigationParameters();
                            overwriteScheduleParam.Add("siteId", site.Id);
                            overwriteScheduleParam.Add("selectScheduleMode", SelectScheduleMode.CopyScheduleToOtherSchedules);
                            overwriteScheduleParam.Add("currentScheduleId", _SelectedSchedule.Id);

                            await NavigationService.NavigateAsync("SelectSchedule", overwriteScheduleParam);
                            break;

                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteSiteSelectedCommand", typeof(SelectSiteViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Plain back navigation, guarded by the same CanNavigate flag as site selection so a back
        /// tap and a site tap can't overlap.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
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
                    Logger.LogException(ex, "ExecuteBackCommand", typeof(SelectSiteViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
