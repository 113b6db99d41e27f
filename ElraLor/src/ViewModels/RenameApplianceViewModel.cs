/*
 * Lets the user rename one appliance of a site. Navigation parameters supply the site id and the
 * appliance being edited. The Next command validates the friendly name and checks it against every
 * appliance in the site's cached zone list. It then calls the rename API, patches the cached list
 * and goes back with a refresh flag. Close shows a cancel confirmation dialog, and when a message
 * with that dialog's title comes back to this page, OnNavigatedTo goes back further only for the
 * "Button2" result.
 */
using Acr.UserDialogs;
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class RenameApplianceViewModel : BaseViewModel
    {
        DialogMessages _dialogMessages;
        IAPIService _apiService;
        /// <summary>
        /// Set from the siteId navigation parameter and used in both the cache key Zones{_SiteId}
        /// and the rename request.
        /// </summary>
        Guid _SiteId { get; set; }

        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }
        /// <summary>
        /// Starts as a blank instance so that bindings and the name check have an object before
        /// OnNavigatingTo replaces it.
        /// </summary>
        DirectAppliance _DirectAppliance = new DirectAppliance();
        public DirectAppliance DirectAppliance
        {
            get { return _DirectAppliance; }
            set { SetProperty(ref _DirectAppliance, value); }
        }

        public RenameApplianceViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                // Each parameter is optional, and a missing key leaves the current value in place.
                if (parameters.ContainsKey("siteId"))
                {
                    _SiteId = parameters.GetValue<Guid>("siteId");
                }

                if (parameters.ContainsKey("selectedAppliance"))
                {
                    DirectAppliance = parameters.GetValue<DirectAppliance>("selectedAppliance");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatingTo), typeof(RenameApplianceViewModel).ToString(), "");
            }
            finally
            {
                // Reset on every arrival so that a guard left false elsewhere cannot lock the
                // page.
                CanNavigate = true;
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Only an arrival that carries a DialogMessage is handled here; plain arrivals go
                // straight to the finally block.
                if (parameters.ContainsKey("message"))
                {
                    CanNavigate = false;

                    DialogMessage message = parameters.GetValue<DialogMessage>("message");
                    var result = message.Result;

                    // This means we are returning from the cancel confirmation popup
                    if (message.Title == _dialogMessages.ConfirmCancel.Title)
                    {
                        //check if button was clicked
                        if (result != null)
                        {
                            // Only "Button2" leaves the page; any other result string keeps the
                            // user on the rename screen.
                            switch (result)
                            {
                                case "Button2":
                                    CanNavigate = false;
                                    try
                                    {
                                        await NavigationService.GoBackAsync();
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(RenameApplianceViewModel).ToString(), "");
            }
            finally
            {
                CanNavigate = true;
            }
        }

        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The user's choice is handled in OnNavigatedTo, when a message whose title
                    // matches ConfirmCancel arrives.
                    await ShowDialogMessage(_dialogMessages.ConfirmCancel);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(RenameApplianceViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // If the name fails ValidateProperty, this method does nothing more and only
                    // releases the guard.
                    if (DirectAppliance.ValidateProperty("FriendlyName"))
                    {
                        // If the cache entry is missing or unreadable, Catch turns it into an
                        // empty list, and the null check below covers a stored null, so the later
                        // steps always have a list.
                        List<DirectZone> results = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                        if (results == null)
                            results = new List<DirectZone>();

                        // Flattens every zone's appliances into one list of the same objects that
                        // results holds, which is why editing one of them below changes what is
                        // written back to the cache.
                        var appliances = results.SelectMany(x => x.DirectAppliances).ToList();

                        // only continue if the entered appliance name is not already in use
                        if (appliances.Count(x => x.FriendlyName != null && x.FriendlyName.Trim().Equals(DirectAppliance.FriendlyName.Trim(), StringComparison.OrdinalIgnoreCase) && x.Id != DirectAppliance.Id) < 1)
                        {
                            // The loading overlay is created before the try so that its disposal
                            // runs whether the API call, the cache write or the navigation throws.
                            var processDialog = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black);
                            try   // finally to ensure the progress dialog is cleaned up
                            {
                                // The request carries a new appliance that copies only Id,
                                // FriendlyName and ZoneId, so no other property of the bound
                                // object is sent.
                                var param = new DirectApplianceParameter
                                {
                                    SiteId = _SiteId,
                                    Id = DirectAppliance.Id,
                                    DirectAppliance = new DirectAppliance
                                    {
                                        Id = DirectAppliance.Id,
                                        FriendlyName = DirectAppliance.FriendlyName,
                                        ZoneId = DirectAppliance.ZoneId
                                    }
                                };
                                Logger.LogEvent("Calling API to rename appliance", nameof(ExecuteNextCommand), typeof(RenameApplianceViewModel).ToString());
                                // The cache is updated only after this call returns, so a failed
                                // rename leaves the cached name unchanged and is handled by
                                // HandleError.
                                await _apiService.RenameAppliance(param);
                                Logger.LogEvent("Appliance renamed in cloud - updating cache", nameof(ExecuteNextCommand), typeof(RenameApplianceViewModel).ToString());

                                // The appliance can be absent from the cache, for example after a
                                // cache miss gives an empty list; the list is then written back
                                // without a change.
                                var appliance = appliances.FirstOrDefault(x => x.Id == DirectAppliance.Id);

                                if (appliance != null)
                                {
                                    appliance.FriendlyName = DirectAppliance.FriendlyName;
                                }

                                // update the appliance information
                                await BlobCache.LocalMachine.InsertObject($"Zones{_SiteId}", results);

                                var navigationParameters = new NavigationParameters();
                                // The previous page receives refreshAppliances set to true among
                                // its navigation parameters.
                                navigationParameters.Add("refreshAppliances", true);
                                await NavigationService.GoBackAsync(navigationParameters);
                            }
                            finally
                            {
                                processDialog?.Dispose();
                            }
                        }
                        else
                        {
                            // Reached when another appliance already has the same trimmed name,
                            // ignoring case. For example, if a different Id is named "Boiler",
                            // entering " boiler " counts 1 and lands here. The Id test leaves out
                            // the appliance's own name, so saving the name unchanged still
                            // proceeds.
                            await ShowDialogMessage(_dialogMessages.ApplianceNameAlreadyExists, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // HandleError is given the rename failure message and the site id, and the
                    // finally below still re-enables the commands.
                    HandleError(ex, nameof(ExecuteNextCommand), typeof(RenameApplianceViewModel).ToString(), _dialogMessages.ErrorOccurredRenamingAppliance, _SiteId);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
