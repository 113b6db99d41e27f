/*
 * Lists the users of one site who can be given ownership of it, and carries out the transfer for
 * the user picked. On navigation with a "site" parameter, the site is stored and a background
 * fetch runs. The fetch gets all users from the API, caches the full list under "SiteUsers", and
 * shows only this site's accepted, non-Primary users. Picking a user stores it in SelectedUser and
 * opens "DialogTransferOwnership". A later navigation carrying "transferOwnership" calls the API
 * with that stored user and, on success, rewrites the cached "Sites" and "SiteUsers" entries to
 * show the swapped roles. The shared CanNavigate flag lets only one navigation run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Prism.Navigation;
using System.Reactive.Linq;
using ElraLor.Resx;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Common.Constants;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Akavache;

namespace ElraLor.ViewModels
{
    public class TransferOwnershipPageViewModel : BaseViewModel
    {
        private IAPIService _apiService;
        /// <summary>
        /// Supplies the error text passed to HandleError when a transfer fails.
        /// </summary>
        private DialogMessages _dialogMessages;

        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand RefreshUsersCommand { get; set; }
        public ICommand UserSelectedCommand { get; set; }
    
        private ObservableCollection<DirectSiteUser> _SiteUsers;
        public ObservableCollection<DirectSiteUser> SiteUsers
        {
            get => _SiteUsers;
            set => SetProperty(ref _SiteUsers, value);
        }

        private bool _IsRefreshing;
        public bool IsRefreshing
        {
            get => _IsRefreshing;
            set => SetProperty(ref _IsRefreshing, value);
        }

        private bool _HasNoUsers;
        public bool HasNoUsers
        {
            get => _HasNoUsers;
            set => SetProperty(ref _HasNoUsers, value);
        }

        private bool _ShowSubtitle;
        public bool ShowSubtitle
        {
            get => _ShowSubtitle;
            set => SetProperty(ref _ShowSubtitle, value);
        }

        /// <summary>
        /// Set when a user is tapped and cleared on each new "site" navigation; TransferOwnership
        /// reads its SiteId, UserId, Email and FullName, so a null value there throws and is
        /// reported through HandleError.
        /// </summary>
        private DirectSiteUser _SelectedUser;
        public DirectSiteUser SelectedUser
        {
            get => _SelectedUser;
            set => SetProperty(ref _SelectedUser, value);
        }

        /// <summary>
        /// Comes from the "site" navigation parameter; the user filters in both the refresh and the
        /// transfer dereference its Id, so it must be set before either runs.
        /// </summary>
        private DirectSite _SelectedSite;
        public DirectSite SelectedSite
        {
            get => _SelectedSite;
            set => SetProperty(ref _SelectedSite, value);
        }

        private string _Subtitle;
        public string Subtitle
        {
            get => _Subtitle;
            set => SetProperty(ref _Subtitle, value);
        }

        public TransferOwnershipPageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _apiService = apiService;
            _dialogMessages = dialogMessages;
            
            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            RefreshUsersCommand = new Command(ExecuteRefreshUsersCommand);
            UserSelectedCommand = new Command(ExecuteUserSelectedCommand);
        }
        /// <summary>
        /// CanNavigate drops repeated taps while GoBackAsync is pending, and the finally block
        /// restores it so a failed navigation does not leave the button dead.
        /// </summary>
        private async void BackToSettingsPage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    _ = await NavigationService.GoBackAsync();
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "BackToSettingsPage", GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// With no internet access it returns before calling the API, but the finally block still
        /// clears IsRefreshing and recomputes ShowSubtitle from the current HasNoUsers.
        /// </summary>
        private async Task RefreshUsersFromServer()
        {
            try
            {
                    Logger.LogEvent($"Calling API to refresh users from server", "RefreshUsersFromServer", GetType().ToString());

                    // check to make sure app has network connection
                    if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                    {
                        return;
                    }

                    // The full, unfiltered list is cached, so TransferOwnership later has to
                    // filter the cached copy by site itself.
                    List<DirectSiteUser> siteusers = await _apiService.GetAllUsersForSites();

                    // cache latest site users
                    _ = await Akavache.BlobCache.LocalMachine.InsertObject<List<DirectSiteUser>>("SiteUsers", siteusers);

                    // The bound properties are updated through the main-thread dispatcher because
                    // this method runs on a background task started by GetUsersForSites.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsRefreshing = false;

                        if (siteusers != null)
                        {
                            // Example: if a site has a Primary user, a pending invitee and an
                            // accepted Secondary user, only the Secondary user is kept; users of
                            // other sites are dropped too.
                            siteusers = siteusers.Where(x => x.SiteId == SelectedSite.Id && !x.IsPendingInvitation && x.RoleName != "Primary").ToList();
                        }

                        UpdateListItems(siteusers);

                        // True for a null list or one with no entries after filtering; it drives
                        // both the empty-state view and, through the finally block, ShowSubtitle.
                        HasNoUsers = (siteusers == null || siteusers.Count < 1);
                    });
            }
            catch (Exception e)
            {
                HandleError(e, "RefreshUsersFromServer", GetType().ToString());
            }
            finally
            {
                ShowSubtitle = !HasNoUsers;
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Runs the refresh on a thread-pool task and discards the returned Task, so callers
        /// continue at once. Errors are caught inside the task, and IsRefreshing is cleared on the
        /// main thread whatever the outcome.
        /// </summary>
        private void GetUsersForSites()
        {
            _ = Task.Factory.StartNew(async () =>
            {
                try
                {
                    await RefreshUsersFromServer();
                }
                catch (Exception e)
                {
                    HandleError(e, "GetUsersForSites", GetType().ToString());
                }
                finally
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsRefreshing = false;
                    });
                }
            });            
        }

        /// <summary>
        /// Acts only when a "site" parameter is present. It clears the previous selection and sets
        /// IsRefreshing before the fetch starts, so the loading state shows until the background
        /// work resets it.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            try
            {
                if (parameters.ContainsKey("site"))
                {
                    SelectedSite = parameters.GetValue<DirectSite>("site");
                    // The localized format string gets the site name as its first placeholder.
                    Subtitle = string.Format(LanguageResources.TransferOwnershipSubtitle, SelectedSite.Name);

                    SelectedUser = null;
                    IsRefreshing = true;
                    GetUsersForSites();
                }                
            }
            catch (Exception e)
            {
                Logger.LogException(e, "OnNavigatingTo", GetType().ToString());
            }
        }

        /// <summary>
        /// Because this is async void, nothing awaits it, so exceptions from the transfer that
        /// escape its own handler are caught and logged here.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("transferOwnership"))
                {
                    await TransferOwnership();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, "OnNavigatedTo", GetType().ToString());
            }
        }

        /// <summary>
        /// Replaces SiteUsers with a new collection instead of editing the old one, so the binding
        /// sees one property change. A null or empty input gives an empty collection. Every kept
        /// user's RoleType is overwritten with the localized "User" label.
        /// </summary>
        private void UpdateListItems(List<DirectSiteUser> users)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (users != null && users.Count > 0)
                    {
                        foreach (var x in users)
                        {
                            // update role type
                            x.RoleType = LanguageResources.User;
                        }

                        SiteUsers = new ObservableCollection<DirectSiteUser>(users);
                    }
                    else { SiteUsers = new ObservableCollection<DirectSiteUser>(); }

                    System.Console.WriteLine(users);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "UpdateListItems", GetType().ToString());
                }
            });
        }

        /// <summary>
        /// Sets IsRefreshing first so the indicator shows at once, then starts the same background
        /// fetch used on navigation.
        /// </summary>
        public void ExecuteRefreshUsersCommand(object obj)
        {
            try
            {
                IsRefreshing = true;
                GetUsersForSites();
            }
            catch (Exception e)
            {
                Logger.LogException(e, "ExecuteRefreshUsersCommand", GetType().ToString());
            }
        }

        /// <summary>
        /// The tapped item arrives as object and is cast with "as", so anything other than a
        /// DirectSiteUser is stored and passed on to the dialog as null.
        /// </summary>
        public async void ExecuteUserSelectedCommand(object obj)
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
                    await NavigationService.NavigateAsync("DialogTransferOwnership", param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "ExecuteUserSelectedCommand", GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The loading dialog is disposed by the using block. Each non-success result code is
        /// turned into an exception, so every failure reaches the single catch and shows the
        /// transfer error message.
        /// </summary>
        private async Task TransferOwnership()
        {
            IProgressDialog progress = null;

            try
            {
                using (progress = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                {
                    TransferOwnershipRequest newRequest = new TransferOwnershipRequest()
                    {
                        SiteId = SelectedUser.SiteId,
                        ToUserId = new Guid(SelectedUser.UserId)
                    };

                    Logger.LogEvent("Calling API to transfer ownership of site", "TransferOwnership", GetType().ToString());

                    // request the primary user transfer ownership of site.  This will change the 
                    // primary into a secondary and make this secondary the primary.
                    int result = await _apiService.TransferOwnership(newRequest);

                    switch(result)
                    {
                        case (int)TransferOwnershipResultCodes.Successful:
                            Logger.LogEvent("Transfer ownership successful - updating cache", "TransferOwnership", GetType().ToString());

                            // update the user's cache for sites so that their access is updated
                            var sites = await Observable.Catch<List<DirectSite>>(Akavache.BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites"),
                                Observable.Return(new List<DirectSite>()));

                            var cachedSite = sites.FirstOrDefault(h => h.Id == SelectedSite.Id);
                            // The current user gives up ownership, so the cached site records them
                            // as Secondary and names the new owner's email as primary.
                            if (cachedSite != null)
                            {
                                cachedSite.RoleName = "Secondary";
                                cachedSite.PrimaryUserEmail = SelectedUser.Email;
                            }
                            _ = await Akavache.BlobCache.LocalMachine.InsertObject("Sites", sites);

                            // Cache the latest site users, as viewed by the new primary user
                            var siteusers = await Observable.Catch<List<DirectSiteUser>>(Akavache.BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers"),
                                Observable.Return(new List<DirectSiteUser>()));

                            // Only this site's accepted users are kept, so the "SiteUsers" entry
                            // written back no longer holds other sites' users.
                            siteusers = siteusers.Where(x => x.SiteId == SelectedSite.Id && !x.IsPendingInvitation).ToList();
                            // update secondary to primary
                            var selectedSiteUsers = siteusers.Where(x => x.SiteId == SelectedSite.Id);
                            var primaryuser = selectedSiteUsers.FirstOrDefault(x => x.RoleName == "Primary");
                            // Guid.ToString() gives the lowercase hyphenated form, so this matches
                            // only cached UserId strings stored in that form.
                            var secondaryuser = selectedSiteUsers.FirstOrDefault(x => (x.UserId == newRequest.ToUserId.ToString()));

                            // Both role changes act on objects held in siteusers, so the list
                            // written next carries them.
                            if (primaryuser != null) primaryuser.RoleName = "Secondary";
                            if (secondaryuser != null) secondaryuser.RoleName = "Primary";

                            _ = await Akavache.BlobCache.LocalMachine.InsertObject("SiteUsers", siteusers);

                            // Navigate to the TransferSuccessPage
                            var param2 = new NavigationParameters();
                            // The new owner's display name is passed to the success page.
                            param2.Add("userName", SelectedUser.FullName);

                            _ = await NavigationService.NavigateAsync("TransferOwnershipSuccess", param2);
                            break;
                        case (int)TransferOwnershipResultCodes.NotPrimaryUser:
                            Logger.LogEvent("Transfer ownership failed - not primary user", "TransferOwnership", GetType().ToString());
                            // Thrown so the catch below logs it and shows the transfer error
                            // dialog.
                            throw new Exception("User requesting transfer ownership is not primary user");
                        case (int)TransferOwnershipResultCodes.ToUserDoesNotExist:
                            Logger.LogEvent("Transfer ownership failed - user does not exist", "TransferOwnership", GetType().ToString());
                            throw new Exception("User does not exist");
                        default:
                            Logger.LogEvent($"Transfer ownership failed - unknown result code: {result}", "TransferOwnership", GetType().ToString());
                            throw new Exception("Transfer ownership request failed.  Unknown code returned from API. Code:" + result);
                    }
                }
            }
            catch (Exception e)
            {
                HandleError(e, "TransferOwnership", GetType().ToString(),_dialogMessages.ErrorOccurredTransferringOwnership);
            }
            finally
            {
                // Clears any refresh indicator left on, whether the transfer succeeded or failed.
                IsRefreshing = false;
            }
        }
    }
}
