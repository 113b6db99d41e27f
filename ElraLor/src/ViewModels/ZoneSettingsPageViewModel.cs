/*
 * Drives a zone settings screen: it holds the zone received through navigation, turns each command
 * into a guarded page navigation, and runs a multi-step delete flow. Deleting starts with a
 * confirmation dialog, and its answer is handled in OnNavigatedTo from a "message" parameter. That
 * answer either deletes the zone at once or, when the zone has appliances, opens a second dialog.
 * The second answer either removes the zone with its appliances through RemoveZone or hands the
 * appliance ids to the SelectZone page. RemoveZone deletes through the API service, rewrites the
 * cached zone list for the site, and then navigates away; the same cached list is read back to
 * refresh appliances after one was added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using Prism.Navigation;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class ZoneSettingsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// API client, used only by RemoveZone to delete the zone remotely.
        /// </summary>
        private IAPIService _apiService;
        /// <summary>
        /// Dialog definitions. Their Title values are how OnNavigatedTo tells which dialog a
        /// returned result belongs to.
        /// </summary>
        private DialogMessages _dialogMessages;
        public ICommand NavigateToHelpCommand { get; set; }
        public ICommand NavigateBackToZoneCommand { get; set; }
        public ICommand DeleteZoneCommand { get; set; }
        public ICommand SetZoneTemperatureCommand { get; set; }
        public ICommand AddApplianceCommand { get; set; }
        public ICommand MoveApplianceCommand { get; set; }
        public ICommand RenameZoneCommand { get; set; }


        #region selectedzone
        private DirectZone _SelectedZone;
        /// <summary>
        /// Zone being edited. It is set from the "selectedZone" parameter and read by every
        /// handler, so handlers that touch its members assume a zone has arrived first.
        /// </summary>
        public DirectZone SelectedZone
        {
            get { return _SelectedZone; }
            set
            {
                SetProperty(ref _SelectedZone, value);
            }
        }
        #endregion


        /// <summary>
        /// Each command wraps a handler below. The handlers read _apiService and _dialogMessages
        /// only when they run, after construction has set them.
        /// </summary>
        public ZoneSettingsPageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            NavigateToHelpCommand = new Command(ExecuteNavigateToHelpCommand);
            NavigateBackToZoneCommand = new Command(BackToZonePage);
            DeleteZoneCommand = new Command(ExecuteDeleteZoneCommand);
            AddApplianceCommand = new Command(ExecuteAddApplianceCommand);
            SetZoneTemperatureCommand = new Command(ExecuteSetZoneTemperatureCommand);
            MoveApplianceCommand = new Command(ExecuteMoveApplianceCommand);
            RenameZoneCommand = new Command(ExecuteRenameZoneCommand);
            _apiService = apiService;
            _dialogMessages = dialogMessages;
        }


        #region Navigation
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
        }

        /// <summary>
        /// This is async void, so nothing awaits it, and the outer try logs any failure instead of
        /// letting it escape. The steps run in order: the zone is set first and its appliances are
        /// refreshed next, so the delete branches below count and collect the updated appliance
        /// list.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("selectedZone"))
                {
                    SelectedZone = parameters.GetValue<DirectZone>("selectedZone");
                }

                if (parameters.ContainsKey("refreshAppliances"))
                {
                    await RefreshAppliancesFromCache();
                }


                // Handle Delete Zone
                if (parameters.ContainsKey("message"))
                {
                    DialogMessage dialogMessage = parameters.GetValue<DialogMessage>("message");
                    var userResponse = dialogMessage.Result;

                    // Result of the first delete confirmation. Button1 leaves things as they are.
                    // Button2 goes on to a second dialog when the zone has appliances, or straight
                    // to RemoveZone when it has none.
                    if (dialogMessage.Title == _dialogMessages.DeleteZone_Confirmation.Title)
                    {
                        switch (dialogMessage.Result)
                        {
                            case "Button1":
                                break;
                            // Yes
                            case "Button2":
                                // CanNavigate is cleared while the follow-up dialog or deletion
                                // runs, so the command handlers, which check it, ignore taps
                                // meanwhile. The finally block restores it even on failure.
                                CanNavigate = false;
                                try
                                {
                                    if (SelectedZone.HasAppliances)
                                    {
                                        // More than one appliance picks the plural dialog with a
                                        // count in its detail; for example, three appliances give
                                        // the DeletingAppliancesDetail text formatted with 3.
                                        // Otherwise the single-appliance dialog is shown, which
                                        // also happens when HasAppliances is true but the list
                                        // holds one item or none.
                                        if (SelectedZone.DirectAppliances.Count > 1)
                                        {
                                            var message = _dialogMessages.DeleteAppliances_Confirmation;
                                            message.Detail = string.Format(Resx.LanguageResources.DeletingAppliancesDetail, SelectedZone.NumberOfAppliances).ToString();
                                            await ShowDialogMessage(message);
                                        }
                                        else
                                        {
                                            await ShowDialogMessage(_dialogMessages.DeleteAppliancesSingle_Confirmation);
                                        }
                                    }
                                    else
                                    {
                                        // Just delete the zone if no appliances
                                        await RemoveZone(SelectedZone);
                                    }
                                } finally
                                {
                                    CanNavigate = true;
                                }
                                break;
                        }
                    }

                    // Handle deleting all appliances
                    if (dialogMessage.Title == _dialogMessages.DeleteAppliances_Confirmation.Title || dialogMessage.Title == _dialogMessages.DeleteAppliancesSingle_Confirmation.Title)
                    {
                        switch (dialogMessage.Result)
                        {
                            case "Button1":
                                // if appliances, delete zone including appliances
                                await RemoveZone(SelectedZone);
                                break;
                            case "Button2":
                                CanNavigate = false;
                                try
                                {
                                    // if appliances, re-locate those to another zone
                                    var ApplianceIds = new List<string>();
                                    foreach (var appliance in SelectedZone.DirectAppliances)
                                    {
                                        ApplianceIds.Add(appliance.Id);
                                    }

                                    var param = new NavigationParameters()
                                    {
                                        { "siteId", SelectedZone.SiteId },
                                        { "selectZoneMode", SelectZoneMode.DeleteZone },
                                        { "selectedAppliances", ApplianceIds },
                                        { "currentZoneId", SelectedZone.Id },
                                    };
                                    await NavigationService.NavigateAsync("SelectZone", param);
                                } finally
                                {
                                    CanNavigate = true;
                                }
                                break;
                        }                        
                    }
                }
            } catch (Exception exception)
            {
                Logger.LogException(exception, "OnNavigatedTo", typeof(ZoneSettingsPageViewModel).ToString());
            }
           
        }
        #endregion

        /// <summary>
        /// Replaces SelectedZone.DirectAppliances with the copy stored in the local cache under
        /// "Zones" plus the site id, e.g. "Zones42" for site 42, sorted by FriendlyName. A missing
        /// or unreadable cache entry becomes an empty list through Catch, so no zone matches and
        /// the current appliances are kept. A matching zone with a null list yields an empty list,
        /// so later Count and foreach calls in the delete flow never meet null.
        /// </summary>
        private async Task RefreshAppliancesFromCache()
        {
            try
            {
                // if we just added an appliance, get the refreshed from cache.
                var zones = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                // Update the appliances from the cache for subsequent calling of delete methods.
                var matchingZone = zones.FirstOrDefault(x => x.Id == SelectedZone.Id);
                if (matchingZone != null)
                {
                    if (matchingZone.DirectAppliances != null)
                    {
                        var appliances = matchingZone.DirectAppliances.OrderBy(x => x.FriendlyName).ToList();
                        SelectedZone.DirectAppliances = appliances;
                    }
                    else
                    {
                        SelectedZone.DirectAppliances = new List<DirectAppliance>();
                    }
                }
            } catch (Exception exception)
            {
                Logger.LogException(exception, "RefreshAppliancesFromCache", typeof(ZoneOverviewPageViewModel).ToString());
            }
          
        }

        #region command handlers

        /// <summary>
        /// Opens the add-appliance flow for this site. The same pattern repeats in every handler:
        /// return at once if CanNavigate is false, clear it during the awaited navigation, and
        /// restore it in finally, so a double tap starts only one navigation.
        /// </summary>
        private async void ExecuteAddApplianceCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters()
                    {
                        { "fromZoneSettings", true },
                        { "siteId", SelectedZone.SiteId },
                    };
                    await NavigationService.NavigateAsync("AddApplianceVerifyPage", param);
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception, "ExecuteAddApplianceCommand", typeof(ZoneSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the help page through Device.OpenUri. The call is synchronous, so the guard only
        /// spans the OpenUri call itself.
        /// </summary>
        private void ExecuteNavigateToHelpCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Device.OpenUri(new Uri("https://support.example/faq/"));
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception, "ExecuteNavigateToHelpCommand", typeof(ZoneSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Passes SelectedZone itself, not a copy, to the move page.
        /// </summary>
        private async void ExecuteMoveApplianceCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters()
                    {
                        { "currentZone", SelectedZone },
                    };
                    await NavigationService.NavigateAsync("MoveAppliancesPage", param);
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception, "ExecuteMoveApplianceCommand", typeof(ZoneSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Renaming reuses the AddZone page and passes a copy from Clone rather than SelectedZone
        /// itself.
        /// </summary>
        private async void ExecuteRenameZoneCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters()
                    {
                        { "selectedZone", SelectedZone.Clone() },
                    };
                    await NavigationService.NavigateAsync("AddZone", param);
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception, "ExecuteRenameZoneCommand", typeof(ZoneSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Only shows the first confirmation. The answer is handled in OnNavigatedTo, which matches
        /// the returned message by its title.
        /// </summary>
        private async void ExecuteDeleteZoneCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await ShowDialogMessage(_dialogMessages.DeleteZone_Confirmation);
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception, "ExecuteDeleteZoneCommand", typeof(ZoneSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }


        /// <summary>
        /// The command parameter goes through Convert.ToInt32, so either a numeric string or a
        /// boxed number works. A value that cannot convert throws and is logged, and any mode other
        /// than Comfort or Eco does nothing.
        /// </summary>
        private async void ExecuteSetZoneTemperatureCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var mode = Convert.ToInt32(obj);
                    switch (mode)
                    {
                        case (int)UpdateTemperatureMode.Comfort:
                        case (int)UpdateTemperatureMode.Eco:

                            var param = new NavigationParameters()
                        {
                            { "updateTemperatureMode", (UpdateTemperatureMode)mode },
                            { "selectedZone", SelectedZone },
                        };
                            await NavigationService.NavigateAsync("SetZoneTemperaturePage", param);
                            break;
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception, "ExecuteSetZoneTemperatureCommand", typeof(ZoneSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Goes back with SelectedZone, so the previous page receives the zone, including any
        /// appliance list refreshed from cache.
        /// </summary>
        private async void BackToZonePage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters()
                    {
                        { "selectedZone", SelectedZone}
                    };

                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception, "BackToZonePage", typeof(ZoneSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Deletes the zone through the API, then removes it by Id from the cached list for its
        /// site and writes the list back, so cached readers such as RefreshAppliancesFromCache no
        /// longer find it. If the API call throws, the cache is left untouched and HandleError
        /// reports DeleteZone_Error.
        /// </summary>
        private async Task RemoveZone(DirectZone zoneToRemove)
        {
            try
            {
                // The check is on SelectedZone, not on the zoneToRemove argument; the later
                // navigation reads SelectedZone.SiteId.
                if (SelectedZone == null)
                {
                    return;
                }

                // delete from the cloud and update the cache
                using (var loading = _dialogs.Loading(Resx.LanguageResources.Deleting, null, null, true, Acr.UserDialogs.MaskType.Black))
                {
                    Logger.LogEvent("Calling API to delete zone", "RemoveZone", typeof(ZoneSettingsPageViewModel).ToString());

                    await _apiService.DeleteZone(zoneToRemove);

                    Logger.LogEvent("Zone removed from cloud - updating cache", "RemoveZone", typeof(ZoneSettingsPageViewModel).ToString());
                    var zones = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{zoneToRemove.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                    // A zone id that is not in the cache leaves the list as it was, and the list
                    // is still written back unchanged.
                    zones = zones.Where(x => x.Id != zoneToRemove.Id).ToList();

                    await Akavache.BlobCache.LocalMachine.InsertObject($"Zones{zoneToRemove.SiteId}", zones);

                    // Navigation is queued on the main thread. BeginInvokeOnMainThread only
                    // schedules the action, so the using block may close the overlay before the
                    // navigation runs.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await GoBackToRootOrOverview(SelectedZone.SiteId, false, false);
                    });
                }
            }
            catch (Exception exception)
            {
                HandleError(exception, "RemoveZone", typeof(Views.ZoneSettingsPage).ToString(), _dialogMessages.DeleteZone_Error);
            }
        }


    }
}
