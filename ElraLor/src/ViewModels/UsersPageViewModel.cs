/*
 * Loads the users of every site on the account, groups them by site name for a list, and sets the
 * empty-state text and whether adding users is allowed. GetUsersForSites reads the "SiteUsers" key
 * through Akavache GetAndFetchLatest, which emits the cached list and then a server list from
 * GetSiteUsersFromServer when forced or stale; each emission runs UpdateListItems and the flag
 * logic on the main thread. OnNavigatedTo handles parameters passed back from other pages:
 * "removeUser" deletes SelectedUser through DeleteUser, "siteInvitationResult" refreshes or shows
 * a dialog, and "loadUsers" seeds the flags from the cache. FromEditSite and SelectedSite, set
 * from a "site" parameter, narrow the list and flags to one site. The command handlers share
 * CanNavigate so only one navigation runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class UsersPageViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Injected in the constructor; GetSiteUsersFromServer and DeleteUser use it for all server
        /// calls.
        /// </summary>
        IAPIService _apiService;
        DialogMessages _dialogMessages;
        /// <summary>
        /// Bound list; each group is keyed by site name and holds that site's users in display
        /// order.
        /// </summary>
        private ObservableCollection<Grouping<string, DirectSiteUser>> _SiteUsers;
        private bool _IsRefreshing;
        private bool _HasNoUsers = false;
        private DirectSiteUser _SelectedUser;
        /// <summary>
        /// In the all-sites mode this is computed only by OnNavigatedTo from the cached "Sites"
        /// list; GetUsersForSites reads it as it stands.
        /// </summary>
        private bool _HasPrimarySites;
        /// <summary>
        /// Set only from the "site" navigation parameter; GetUsersForSites, UpdateListItems,
        /// DeleteUser and LaunchAddUserToSitePage read its Id or RoleName when FromEditSite is
        /// true.
        /// </summary>
        private DirectSite _SelectedSite;
        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand RefreshUsersCommand { get; set; }
        public ICommand DeleteUserCommand { get; set; }
        public ICommand NavigateToAddUserCommand { get; set; }

        public ObservableCollection<Grouping<string, DirectSiteUser>> SiteUsers
        {
            get { return _SiteUsers; }
            set { SetProperty(ref _SiteUsers, value); }
        }

        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set { SetProperty(ref _IsRefreshing, value); }
        }

        public bool HasNoUsers
        {
            get { return _HasNoUsers; }
            set { SetProperty(ref _HasNoUsers, value); }
        }

        public DirectSiteUser SelectedUser
        {
            get { return _SelectedUser; }
            set { SetProperty(ref _SelectedUser, value); }
        }

        public bool HasPrimarySites
        {
            get { return _HasPrimarySites; }
            set { SetProperty(ref _HasPrimarySites, value); }
        }

        public DirectSite SelectedSite
        {
            get { return _SelectedSite; }
            set { SetProperty(ref _SelectedSite, value); }
        }

        /// <summary>
        /// When true, the page shows and counts only SelectedSite's users and allows adding only if
        /// the account is Primary on that site.
        /// </summary>
        private bool _FromEditSite = false;
        public bool FromEditSite
        {
            get { return _FromEditSite; }
            set { SetProperty(ref _FromEditSite, value); }
        }

        /// <summary>
        /// Starts as the general empty text; the code swaps it for the single-site or
        /// no-primary-sites text as the mode requires.
        /// </summary>
        private string _NoUserDetail = LanguageResources.NoUserDetail;

        public string NoUserDetail
        {
            get { return _NoUserDetail; }
            set { SetProperty(ref _NoUserDetail, value); }
        }

        /// <summary>
        /// Stays false until a cache or server load shows the account is Primary on at least one
        /// relevant site.
        /// </summary>
        private bool _AllowAdd = false;

        public bool AllowAdd
        {
            get { return _AllowAdd; }
            set { SetProperty(ref _AllowAdd, value); }
        }

        #endregion

        /// <summary>
        /// Each command is a Xamarin.Forms Command bound to a private handler; the handlers do
        /// their own CanNavigate checks rather than using CanExecute.
        /// </summary>
        public UsersPageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            RefreshUsersCommand = new Command(ExecuteRefreshUsersCommand);
            DeleteUserCommand = new Command(ExecuteDeleteUserCommand);
            NavigateToAddUserCommand = new Command(LaunchAddUserToSitePage);
        }

        private async void BackToSettingsPage(object obj)
        {
            // The CanNavigate guard ignores repeated taps while a navigation is running; the
            // finally block always reopens it, even after a logged failure.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "BackToSettingsPage", typeof(UsersPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

       
        /// <summary>
        /// With force false the server is asked again only when the cached copy is older than 24
        /// hours; every caller in this class passes true.
        /// </summary>
        private void GetUsersForSites(bool force = false)
        {
            var cache = BlobCache.LocalMachine;
            var fromServer = cache.GetAndFetchLatest("SiteUsers",
                GetSiteUsersFromServer,
                offset => {
                    var elapsedTime = DateTimeOffset.Now - offset;
                    return (force || elapsedTime > new TimeSpan(24, 0, 0));
                });

            // Subscribe may receive two lists, first the cached one and then the fetched one, so
            // the flags and list can be set twice; each pass is moved to the main thread because
            // it changes bound properties.
            fromServer.Subscribe(
            siteusers => Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshing = false;
                UpdateListItems(siteusers);
                // determine if primary on this site - allow add mode
                try
                {
                    // SelectedSite must be set in this mode; if it is null the property reads
                    // throw and the catch below logs the error.
                    if (FromEditSite)
                    {
                        NoUserDetail = LanguageResources.NoUserDetailSingleSite;
                        HasNoUsers = (siteusers == null || siteusers.Count((x) => x.SiteId == SelectedSite.Id) < 1);
                        AllowAdd = SelectedSite.RoleName == "Primary";
                        HasPrimarySites = SelectedSite.RoleName == "Primary";
                    }
                    else
                    {
                        // This branch does not recompute HasPrimarySites; it keeps the value
                        // OnNavigatedTo last derived from the cached sites.
                        HasNoUsers = (siteusers == null || siteusers.Count < 1);

                        if (HasPrimarySites)
                        {
                            NoUserDetail = LanguageResources.NoUserDetail;
                            AllowAdd = true;
                        }
                        else
                        {
                            NoUserDetail = LanguageResources.NoUserDetailNoSites;
                            AllowAdd = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "GetUsersForSites", typeof(UsersPageViewModel).ToString(), "");
                }

            }), err => HandleError(err, "GetUsersForSites", typeof(UsersPageViewModel).ToString()));
        }

        /// <summary>
        /// Used as the fetch function of GetAndFetchLatest, so the NoInternetException thrown
        /// offline reaches the subscription's error handler rather than a caller.
        /// </summary>
        public async Task<List<DirectSiteUser>> GetSiteUsersFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet) throw new NoInternetException("No internet");
            Logger.LogEvent("Calling API to get users for site", "GetSiteUsersFromServer", typeof(UsersPageViewModel).ToString());

            var users = await _apiService.GetAllUsersForSites();
            return users;
        }


        /// <summary>
        /// The three parameter blocks run in order, so a removal is finished before an invitation
        /// result or a reload is handled in the same navigation.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // The user to remove is SelectedUser, which ExecuteDeleteUserCommand stored before
                // it opened the delete dialog.
                if (parameters.ContainsKey("removeUser"))
                {
                    // user may have been deleted from add users page
                    if (parameters.GetValue<bool>("removeUser"))
                    {
                        try
                        {
                            CanNavigate = false;
                            await DeleteUser(SelectedUser); // delete from server and update cache
                        }
                        finally
                        {
                            // Cleared even when DeleteUser throws or returns early, so the page is
                            // never left blocked.
                            IsRefreshing = false;
                            CanNavigate = true;
                        }
                    }
                }

                if (parameters.ContainsKey("siteInvitationResult"))
                {
                    // The value arrives as an int and is compared with the SiteInvitationResult
                    // members cast to int; any value not listed is ignored.
                    var result = parameters.GetValue<int>("siteInvitationResult");
                    switch (result)
                    {
                        case (int)SiteInvitationResult.Successful:
                            // A successful invitation forces a server fetch so the new pending
                            // entry appears.
                            GetUsersForSites(true);
                            break;
                        case (int)SiteInvitationResult.Unsuccessful:
                            await ShowDialogMessage(_dialogMessages.AddUser_ErrorOccurred, true);
                            break;
                        case (int)SiteInvitationResult.UserTriedToInviteSelf:
                            await ShowDialogMessage(_dialogMessages.AddUser_YouAlreadyHaveAccess, true);
                            break;
                        case (int)SiteInvitationResult.UserAlreadyInvited:
                            await ShowDialogMessage(_dialogMessages.AddUser_InviteAlreadyPending, true);
                            break;
                        case (int)SiteInvitationResult.UserAlreadyHasAccess:
                            await ShowDialogMessage(_dialogMessages.AddUser_UserAlreadyHasAccess, true);
                            break;
                        default:
                            break;
                    }
                }

                // Sets the flags at once from cached data, so the page has the right empty state
                // before the forced fetch at the end returns.
                if (parameters.ContainsKey("loadUsers")) // after add or user removal
                {
                    if (parameters.GetValue<bool>("loadUsers"))
                    {
                        SelectedUser = null;
                        // Catch replaces a missing or unreadable cache entry with an empty list,
                        // so a first run gives empty lists instead of an exception.
                        var users = await BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers")
                                                .Catch(Observable.Return(new List<DirectSiteUser>()));
                        var sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites")
                                                           .Catch(Observable.Return(new List<DirectSite>()));
                        // A "site" parameter switches to single-site mode for this and every later
                        // load.
                        if (parameters.ContainsKey("site")) // from edit site page
                        {
                            FromEditSite = true;
                            SelectedSite = parameters.GetValue<DirectSite>("site");
                            NoUserDetail = LanguageResources.NoUserDetailSingleSite;
                            HasNoUsers = (users == null || users.Count((x) => x.SiteId == SelectedSite.Id) < 1);
                            AllowAdd = SelectedSite.RoleName == "Primary";
                            HasPrimarySites = SelectedSite.RoleName == "Primary";
                        }
                        else
                        {
                            HasNoUsers = (users == null || users.Count < 1);
                            // True when any cached site has the role "Primary", since only then
                            // can the account invite users.
                            HasPrimarySites = (sites != null && sites.Count((h) => h.RoleName == "Primary") > 0);

                            if (HasPrimarySites)
                            {
                                NoUserDetail = LanguageResources.NoUserDetail;
                                AllowAdd = true;
                            }
                            else
                            {
                                NoUserDetail = LanguageResources.NoUserDetailNoSites;
                                AllowAdd = false;
                            }
                        }

                        // The fetched data then goes through GetUsersForSites and sets the same
                        // flags again.
                        GetUsersForSites(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(UsersPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Gives each user a role label and a delete flag, then rebuilds SiteUsers; a null or empty
        /// list gives an empty bound list.
        /// </summary>
        private void UpdateListItems(List<DirectSiteUser> users)
        {
            try
            {
                if (users != null && users.Count > 0)
                {

                    // The cached sites are read synchronously with Wait, with an empty list when
                    // the entry is missing or null.
                    var sites = BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites")
                                              .Catch(Observable.Return(new List<DirectSite>()))
                                              .Wait() ?? new List<DirectSite>();
                    // Ids of the sites where this account is Primary; only users of those sites
                    // can be marked deletable.
                    var primaryIDs = sites.Where(x => x.RoleName == "Primary").Select(x => x.Id).ToList();
                    foreach (DirectSiteUser user in users)
                    {
                        // A pending invitation gets the invitation-sent label and is deletable
                        // only on a site this account owns as Primary.
                        if (user.IsPendingInvitation)
                        {
                            if (primaryIDs.Contains(user.SiteId))
                            {
                                user.CanDelete = true;
                            }
                            user.RoleType = LanguageResources.InvitationSent;
                        }
                        else
                        {
                            // Secondary users get the user label; any other role gets the owner
                            // label and is never marked deletable here. CanDelete is only ever set
                            // to true in this method.
                            if (user.RoleName == "Secondary")
                            {
                                if (primaryIDs.Contains(user.SiteId))
                                {
                                    user.CanDelete = true;
                                }
                                user.RoleType = LanguageResources.User;
                            }
                            else
                            {
                                user.RoleType = LanguageResources.Owner;
                            }
                        }
                    }

                    // OrderBy is a stable sort, so the last OrderBy is the main key: users end up
                    // by SiteName, then RoleName, then LastName, the same as ThenBy. GroupBy keeps
                    // that order, with groups in order of first site name.
                    var groups = users.OrderBy(user => user.LastName).
                                        OrderBy(user => user.RoleName).
                                        OrderBy(user => user.SiteName).
                                        GroupBy(user => user.SiteName).
                                        Select(userGroup => new Grouping<string, DirectSiteUser>(userGroup.Key, userGroup));
                    if (FromEditSite)
                    {
                        // In single-site mode the groups are rebuilt from SelectedSite's users
                        // only, giving at most one group.
                        var ungrouped = users.Where((h) => h.SiteId == SelectedSite.Id).ToList();
                        groups = ungrouped.OrderBy(user => user.LastName).
                                            OrderBy(user => user.RoleName).
                                            OrderBy(user => user.SiteName).
                                            GroupBy(user => user.SiteName).
                                            Select(userGroup => new Grouping<string, DirectSiteUser>(userGroup.Key, userGroup));
                    }

                    // A new collection is assigned rather than editing the old one, so the binding
                    // picks up the change through SetProperty.
                    SiteUsers = new System.Collections.ObjectModel.ObservableCollection<Grouping<string, DirectSiteUser>>(groups); // users as a group list
                }
                else
                {
                    SiteUsers = new System.Collections.ObjectModel.ObservableCollection<Grouping<string, DirectSiteUser>>(); // no users show empty list view
                }
                System.Console.WriteLine(users);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "UpdateListItems", typeof(UsersPageViewModel).ToString());
            }
        }

        /// <summary>
        /// GetUsersForSites returns as soon as it has subscribed, so the finally block resets
        /// IsRefreshing before the data arrives; the subscription also sets it false when data
        /// comes.
        /// </summary>
        public void ExecuteRefreshUsersCommand(object obj)
        {
            try
            {
                IsRefreshing = true;
                GetUsersForSites(true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteRefreshUsersCommand", typeof(UsersPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Only stores the tapped user and opens the delete dialog; the actual removal runs in
        /// OnNavigatedTo when a navigation brings "removeUser" as true.
        /// </summary>
        private async void ExecuteDeleteUserCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    SelectedUser = obj as DirectSiteUser;

                    var param = new NavigationParameters
                    {
                        { "siteUser", SelectedUser }
                    };

                    await NavigationService.NavigateAsync("DialogDeleteUser", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteDeleteUserCommand", typeof(UsersPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Deletes the user from site both in cloud and local cache.
        /// </summary>
        /// <param name="user"></param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        private async Task DeleteUser(DirectSiteUser user)
        {
            // Stays null when the method returns offline, so the finally block disposes only a
            // dialog that was shown.
            IProgressDialog progressDialog = null;
            try
            {
                // Offline, the method returns without a message, and the list and cache are left
                // unchanged.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return;
                }
                progressDialog = _dialogs.Loading(LanguageResources.Saving, maskType: MaskType.Black);
                Logger.LogEvent("Calling API to remove user from site", "DeleteUser", typeof(UsersPageViewModel).ToString());

                // When the API returns false, only a log entry is written and the cache is not
                // touched.
                var success = await _apiService.RemoveUserFromSite(user);

                if (success)
                {
                    Logger.LogEvent("User deleted from site in cloud - updating cache", "DeleteUser", typeof(UsersPageViewModel).ToString());

                    // Delete from local site Users cache.
                    // remove user record. If only 2 users for site then check for primary and delete primary
                    var userList = await BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers")
                                                .Catch(Observable.Return(new List<DirectSiteUser>()));
                    // Counts every cached record for the user's site, owner included.
                    var count = userList.Count((x) => x.SiteId == user.SiteId);

                    // For example, a site with an owner and one user has 2 records; removing the
                    // user leaves only the owner, so the whole site is dropped from the list.
                    if (count <= 2)
                    {
                        userList = userList.Where((x) => x.SiteId != user.SiteId).ToList(); // delete all for site
                    }
                    else
                    {
                        // Pending invitations have no UserId, so they are matched by Email; only
                        // records for user.SiteId are removed.
                        if (String.IsNullOrEmpty(user.UserId))
                        {
                            userList = userList.Where((x) => !(x.SiteId == user.SiteId && x.Email == user.Email)).ToList(); // remove invitation
                        }
                        else
                        {
                            // Matching on UserId and SiteId removes only that user's record for
                            // this site.
                            userList = userList.Where((x) => !(x.SiteId == user.SiteId && x.UserId == user.UserId)).ToList(); // delete user
                        }
                    }

                    // The trimmed list is written back before the UI is refreshed, so later cache
                    // reads and GetAndFetchLatest emissions do not bring the removed user back.
                    await BlobCache.LocalMachine.InsertObject("SiteUsers", userList);

                    UpdateListItems(userList);
                    // HasNoUsers follows the same single-site or all-sites rule as the load paths.
                    if (FromEditSite)
                    {
                        HasNoUsers = (userList == null || userList.Count((x) => x.SiteId == SelectedSite.Id) < 1);
                    }
                    else
                    {
                        HasNoUsers = (userList == null || userList.Count < 1);
                    }
                }
                else
                {
                    Logger.LogEvent("User was not deleted from site in cloud - API returned false", "DeleteUser", typeof(UsersPageViewModel).ToString());
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, "DeleteUser", typeof(UsersPageViewModel).ToString(), _dialogMessages.DeleteUser_Error);

            }
            finally
            {
                progressDialog?.Dispose();
            }
        }

        /// <summary>
        /// In single-site mode the invitation already holds SelectedSite's Id, so the email input
        /// page opens directly; otherwise the user first picks a site in user mode.
        /// </summary>
        private async void LaunchAddUserToSitePage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (FromEditSite)
                    {
                        var siteInvitation = new DirectSiteInvitation { SiteId = SelectedSite.Id };
                        var param = new NavigationParameters { { "siteInvitation", siteInvitation } };

                        await NavigationService.NavigateAsync("DialogEmailAddressInput", param);
                    }
                    else
                    {
                        
                        var param = new NavigationParameters { { "selectSiteMode", SelectSiteMode.User } };
                        await NavigationService.NavigateAsync("SelectSite", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "LaunchAddUserToSitePage", typeof(UsersPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Forces a server fetch whenever the app resumes; the catch only sees errors thrown while
        /// subscribing, because fetch errors go to the subscription's error handler.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            try
            {
                GetUsersForSites(true);
            }
            catch (Exception ex)
            {
                HandleError(ex, "OnResume", typeof(UsersPageViewModel).ToString());
            }
        }
        #region Helpers

        #endregion
    }
}
