/*
 * View model for a site's settings screen. It receives the site to show through navigation
 * parameters and offers commands that open the site's details, users and ownership-transfer pages,
 * open a help link, go back, or start deletion. Every command checks the shared CanNavigate flag,
 * clears it while it works and sets it again in a finally block, so a second tap while one action
 * is running is ignored. Deletion takes two steps: the delete command only shows a confirmation
 * dialog. When a "message" parameter whose title matches either delete confirmation reaches
 * OnNavigatedTo with the answer Button2, RemoveSite deletes the site through the API and then
 * updates the local cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using ElraLor.Views;
using Prism.Navigation;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class SiteSettingsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Service used by RemoveSite to delete the site on the server.
        /// </summary>
        IAPIService _apiService;
        /// <summary>
        /// Holds the dialog definitions; their titles are also used to recognise which confirmation
        /// a returned message answers.
        /// </summary>
        DialogMessages _dialogMessages;

        /// <summary>
        /// Backing field for the site this page edits; it is set from navigation and then passed to
        /// every other page.
        /// </summary>
        DirectSite _SelectedSite;
        public DirectSite SelectedSite
        {
            get { return _SelectedSite; }
            set { SetProperty(ref _SelectedSite, value); }
        }
        /// <summary>
        /// True only when the site's RoleName is exactly "Primary". This chooses which delete
        /// confirmation is shown.
        /// </summary>
        bool _IsPrimaryUser;
        public bool IsPrimaryUser
        {
            get { return _IsPrimaryUser; }
            set { SetProperty(ref _IsPrimaryUser, value); }
        }


        public ICommand NavigateToSiteDetailsCommand { get; set; }
        public ICommand NavigateToSiteUsersCommand { get; set; }
        public ICommand NavigateToHelpCommand { get; set; }
        public ICommand NavigateToTransferOwnershipCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand DeleteSiteCommand { get; set; }

        /// <summary>
        /// Wires each command to its handler and keeps the injected services; navigation itself
        /// goes through the base class.
        /// </summary>
        public SiteSettingsPageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            NavigateToSiteDetailsCommand = new Command(ExecuteNavigateToSiteDetailsCommand);
            NavigateToSiteUsersCommand = new Command(ExecuteNavigateToSiteUsersCommand);
            NavigateToHelpCommand = new Command(ExecuteNavigateToHelpCommand);
            NavigateToTransferOwnershipCommand = new Command(ExecuteNavigateToTransferOwnershipCommand);
            BackCommand = new Command(ExecuteBackCommand);
            DeleteSiteCommand = new Command(ExecuteDeleteSiteCommand);

            _apiService = apiService;
            _dialogMessages = dialogMessages;
        }

        /// <summary>
        /// This is called before the view is displayed
        /// We use it to populate data with values from parameters that were passed and store them in public properties.
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            // When the parameter is absent, as on a return from another page, the site set earlier
            // is kept.
            if (parameters.ContainsKey("SelectedSite"))
            {
                SelectedSite = parameters.GetValue<DirectSite>("SelectedSite");
            }

            // Recomputed on every navigation from whatever site is currently held, using an exact,
            // case-sensitive string comparison.
            IsPrimaryUser = SelectedSite.RoleName == "Primary" ? true : false;
        }

        /// <summary>
        /// Declared async void because it overrides a void method, so any exception raised while
        /// handling a message is caught and logged here rather than passed to the caller.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("message"))
                {
                    DialogMessage dialogMessage = parameters.GetValue<DialogMessage>("message");
                    string dialogMessageResult = dialogMessage.Result;

                    // Both confirmation variants lead to the same removal, so a match on either
                    // title is accepted. Messages with other titles are ignored.
                    if (dialogMessage.Title == _dialogMessages.DeleteSite_Confirmation.Title || dialogMessage.Title == _dialogMessages.DeleteSite_Confirmation_Secondary.Title)
                    {
                        switch (dialogMessage.Result)
                        {
                            // Button2 confirms the deletion. CanNavigate stays false for the whole
                            // removal so that other commands cannot start in the meantime, and the
                            // finally block sets it again even if the removal throws.
                            case "Button2":
                                CanNavigate = false;
                                try
                                {
                                    await RemoveSite(SelectedSite);

                                }
                                finally
                                {
                                    CanNavigate = true;
                                }

                                break;

                            // Button1, or any other result, counts as cancelling, so nothing is
                            // deleted.
                            case "Button1":
                            default:

                                break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(SiteSettingsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// The details page gets SelectedSite.Clone() under "site", while the users and transfer
        /// pages get the SelectedSite instance itself.
        /// </summary>
        private async void ExecuteNavigateToSiteDetailsCommand(Object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {

                    NavigationParameters param = new NavigationParameters();
                    param.Add("site", SelectedSite.Clone());

                    await NavigationService.NavigateAsync("SiteDetailsPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteNavigateToSiteDetailsCommand", typeof(SiteSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the users page with loadUsers set to true together with the current site.
        /// </summary>
        private async void ExecuteNavigateToSiteUsersCommand(Object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("loadUsers", true);
                    param.Add("site", SelectedSite);

                    await NavigationService.NavigateAsync("UsersPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteNavigateToSiteUsersCommand", typeof(SiteSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Synchronous, unlike the other handlers. The flag only blocks re-entry while the external
        /// URI is being opened, and a failure to open it is logged without telling the user.
        /// </summary>
        private void ExecuteNavigateToHelpCommand(Object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        Uri uri = new Uri("https://support.example/faq/");
                        Device.OpenUri(uri);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "ExecuteNavigateToHelpCommand", typeof(SiteSettingsPageViewModel).ToString());
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Only asks for confirmation; nothing is deleted here. The flag is set again as soon as
        /// ShowDialogMessage completes, and the answer is handled later in OnNavigatedTo.
        /// </summary>
        private async void ExecuteDeleteSiteCommand(Object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Primary users and other users see different confirmation texts, but both
                    // lead to the same removal path.
                    if (IsPrimaryUser)
                        await ShowDialogMessage(_dialogMessages.DeleteSite_Confirmation, true);
                    else
                        await ShowDialogMessage(_dialogMessages.DeleteSite_Confirmation_Secondary, true);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteDeleteSiteCommand", typeof(SiteSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Passes the current site to the ownership-transfer page under "site".
        /// </summary>
        private async void ExecuteNavigateToTransferOwnershipCommand(Object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {

                    NavigationParameters param = new NavigationParameters();
                    param.Add("site", SelectedSite);

                    await NavigationService.NavigateAsync("TransferOwnershipPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteNavigateToTransferOwnershipCommand", typeof(SiteSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Returns to the previous page and passes loadSiteFromCache set to true along with the
        /// navigation.
        /// </summary>
        private async void ExecuteBackCommand(Object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("loadSiteFromCache", true);

                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteBackCommand", typeof(SiteSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The API call comes first, so the cache changes only after the server deletion returns
        /// without error; if it throws, the cache is left untouched. After the cache is updated,
        /// navigation back to the root or overview page is queued on the main thread. The API call
        /// receives siteToRemove, while the cache filters use SelectedSite.Id.
        /// </summary>
        private async Task RemoveSite(DirectSite siteToRemove)
        {
            try
            {
                if (SelectedSite != null)
                {
                    // The loading indicator is disposed when the using block ends, whether it ends
                    // normally or with an exception.
                    using (var progress = _dialogs.Loading(LanguageResources.Deleting))
                    {
                        ///
                        /// Call cloud API to delete site and associated data
                        /// 
                        Logger.LogEvent("Calling API to delete site", "RemoveSite", typeof(SiteSettingsPageViewModel).ToString());

                        await _apiService.DeleteSite(siteToRemove);

                        ///
                        /// Remove site from cache and cascade remove related data from cache
                        /// 
                        Logger.LogEvent("Site removed from cloud - updating cache", "RemoveSite", typeof(SiteSettingsPageViewModel).ToString());

                        // Catch replaces a missing or unreadable "Sites" entry with an empty list,
                        // so the filter and write-back still succeed. For example, cached ids [1,
                        // 2, 3] with 2 removed are written back as [1, 3].
                        var sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites")
                                    .Catch(Observable.Return(new List<DirectSite>())); 

                        sites = sites.Where(x => x.Id != SelectedSite.Id).ToList();
                        await BlobCache.LocalMachine.InsertObject("Sites", sites);

                        // Site users are kept in one shared list for all sites, so only the
                        // entries whose SiteId matches the deleted site are dropped.
                        var users = await BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers")
                                    .Catch(Observable.Return(new List<DirectSiteUser>()));

                        users = users.Where(x => x.SiteId != SelectedSite.Id).ToList();
                        await BlobCache.LocalMachine.InsertObject("SiteUsers", users);

                        // Zones are cached under a separate key for each site ("Zones" followed by
                        // the site id), so the whole entry is invalidated instead of being
                        // filtered.
                        await BlobCache.LocalMachine.InvalidateObject<List<DirectZone>>($"Zones{SelectedSite.Id}");

                        // Schedules also share one list for all sites and are filtered by SiteId
                        // in the same way as users.
                        var schedules = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules")
                                    .Catch(Observable.Return(new List<DirectSchedule>()));

                        schedules = schedules.Where(x => x.SiteId != SelectedSite.Id).ToList();
                        await BlobCache.LocalMachine.InsertObject("Schedules", schedules);

                        ///
                        /// The site is gone, so go back to the root or overview page.
                        /// 
                        Device.BeginInvokeOnMainThread(async () => await GoBackToRootOrOverview(Guid.Empty, false, false));

                        // Reset vars
                        sites = null;
                        // The local lists are cleared after the navigation has been queued; the
                        // lists already written to the cache are not affected.
                        users = null;
                        schedules = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the API call or the cache steps ends up here and is reported with
                // the DeleteSite_Error dialog. In that case the navigation to root is never
                // queued, so the user stays on this page.
                HandleError(ex, "RemoveSite", typeof(ElraLor.Views.SiteSettingsPage).ToString(), _dialogMessages.DeleteSite_Error);
            }
        }
    }
}
