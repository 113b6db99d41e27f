/*
 * Offers a choice between adding a zone or an appliance for one site, and passes that site's id on
 * to whichever page is chosen. The site id arrives in the navigation parameters and is kept for
 * every later command. On arrival, the cached zone list for the site is read to set whether zones
 * or appliances already exist. A returned confirm-cancel dialog result can send the user back to
 * the root or overview. Each command checks and clears CanNavigate before acting and restores it
 * in finally, so taps during a running action are ignored.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Views;
using Prism.Navigation;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class AddZoneApplianceViewModel : BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Keeps its default value when no siteId parameter was passed, and that value is then
        /// forwarded by every command and used in the cache key.
        /// </summary>
        private Guid _SiteId { get; set; }
        private bool _HasZonesAlready { get; set; } = false;
        private bool _HasAppliancesAlready { get; set; } = false;

        public ICommand NeedHelpCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        public ICommand SelectZoneCommand { get; set; }
        public ICommand SelectApplianceCommand { get; set; }

        public AddZoneApplianceViewModel(INavigationService navigationService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            NeedHelpCommand = new Command(ExecuteNeedHelpCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
            SelectZoneCommand = new Command(ExecuteSelectZoneCommand);
            SelectApplianceCommand = new Command(ExecuteSelectApplianceCommand);
        }

        /// <summary>
        /// Stores the site id here so that the cache read in OnNavigatedTo, which runs after this,
        /// can use it in its key.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            if (parameters.ContainsKey("siteId"))
            {
                _SiteId = parameters.GetValue<Guid>("siteId");
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("siteId"))
                {
                    try
                    {
                        // The key is "Zones" followed by the site id's string form. Catch turns a
                        // missing key or a failed read into an empty list, so the flags come out
                        // false instead of an exception being thrown.
                        var listOfZones = await (Akavache.BlobCache.LocalMachine.GetObject<System.Collections.Generic.List<Model.DirectZone>>($"Zones{_SiteId}")
                            .Catch(Observable.Return(new System.Collections.Generic.List<Model.DirectZone>())));
                        // A stored null is treated the same as no zones.
                        if (listOfZones == null)
                            listOfZones = new System.Collections.Generic.List<Model.DirectZone>();
                        // For example, two zones where one holds three appliances sets both flags
                        // true, and an empty list sets both false.
                        _HasZonesAlready = listOfZones.Count > 0;
                        _HasAppliancesAlready = listOfZones.Any(x => x.DirectAppliances.Count > 0);
                    }
                    catch
                    {
                        // Not important as it was not found
                    }
                }

                // A message parameter carries a dialog's answer back to this page.
                if (parameters.ContainsKey("message"))
                {
                    CanNavigate = false;
                    var dialog = parameters.GetValue<Model.DialogMessage>("message");
                    var result = dialog.Result;
                    // Only the confirm-cancel dialog, matched by its title, is acted on here, and
                    // any other dialog is ignored.
                    if (dialog.Title == _dialogMessages.ConfirmCancel.Title)
                    {
                        switch (dialog.Result)
                        {
                            // The first button leaves the user on this page.
                            case "Button1":
                                break;
                            case "Button2":
                                CanNavigate = false;
                                // The navigation is queued on the main thread and not awaited, so
                                // this method continues and returns before it finishes.
                                Device.BeginInvokeOnMainThread(
                                        async () => await GoBackToRootOrOverview(_SiteId));
                                CanNavigate = true;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(AddZoneApplianceViewModel).ToString());
            }
            finally
            {
                // Re-enables commands whatever happened above, including after a logged exception.
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Opens the help page outside the app, with the same guard against repeated taps as the
        /// other commands.
        /// </summary>
        private void ExecuteNeedHelpCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Device.OpenUri(new Uri("https://help.example/faq/"));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteNeedHelpCommand), typeof(AddZoneApplianceViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Does not navigate itself; it shows the confirm-cancel dialog, and a returned result with
        /// that dialog's title is handled in OnNavigatedTo.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await ShowDialogMessage(_dialogMessages.ConfirmCancel, false);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(AddZoneApplianceViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Goes to the zone page, passing the same siteId key this page received.
        /// </summary>
        private async void ExecuteSelectZoneCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters
                    {
                        { "siteId", _SiteId }
                    };
                    await NavigationService.NavigateAsync(nameof(AddZone), param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSelectZoneCommand), typeof(AddZoneApplianceViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Goes to the appliance page with the site id under the same key.
        /// </summary>
        private async void ExecuteSelectApplianceCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters
                    {
                        { "siteId", _SiteId }
                    };
                    await NavigationService.NavigateAsync(nameof(AddApplianceVerifyPage), param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSelectApplianceCommand), typeof(AddZoneApplianceViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
