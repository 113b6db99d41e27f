/*
 * Backs a dialog that collects an email address for a site invitation passed in as
 * "siteInvitation". The single button command receives "OK" or some other value, and any other
 * value simply goes back. OK trims and validates the address, then sends the invitation through
 * the API behind a loading overlay. The numeric result is returned as "siteInvitationResult". Any
 * exception in the button handler is passed to HandleError, and the dialog then closes reporting
 * Unsuccessful. CanNavigate is cleared for the whole operation, so repeated taps are ignored until
 * it finishes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using ElraLor.Common.DependancyService;
using ElraLor.Common.Utils;
using ElraLor.Common.Validation;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogEmailAddressInputViewModel : BaseViewModel
    {
        private IAPIService _apiService;

        public ICommand ButtonTappedCommand { get; set; }

        /// <summary>
        /// Edited in place by the view. It must have arrived through navigation before OK can
        /// succeed.
        /// </summary>
        private DirectSiteInvitation _SiteInvitation;
        public DirectSiteInvitation SiteInvitation
        {
            get => _SiteInvitation;
            set => SetProperty(ref _SiteInvitation, value);
        }

        public DialogEmailAddressInputViewModel(
            INavigationService navigationService,
            IAPIService apiService
            ) : base(navigationService)
        {
            _apiService = apiService;
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("siteInvitation"))
                {
                    SiteInvitation = parameters.GetValue<DirectSiteInvitation>("siteInvitation");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", this.GetType().ToString(), "");
            }
        }

        private async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        //close keyboard
                        DependencyService.Get<IKeyboardHelper>(DependencyFetchTarget.GlobalInstance).HideKeyboard();

                        if (obj.ToString() == "OK")
                        {
                            // Trimming happens before validation, so leading or trailing spaces
                            // neither fail the check nor reach the API. If validation fails,
                            // nothing navigates and the dialog stays open.
                            SiteInvitation.EmailAddress = SiteInvitation.EmailAddress.Trim();
                            if (SiteInvitation.ValidateProperty("EmailAddress"))
                            {
                                // The overlay is disposed at the end of the using block, after the
                                // back navigation has been awaited.
                                using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                                {
                                    int result = await SendInvitation();

                                    Logger.LogEvent("Add user to site - API result: " + result, "SendInvitation", this.GetType().ToString());

                                    NavigationParameters param = new NavigationParameters();
                                    param.Add("siteInvitationResult", result);
                                    await NavigationService.GoBackAsync(param);
                                }
                            }
                        }
                        else
                        {
                            await NavigationService.GoBackAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        // This runs for any exception in the block, whether it comes from the
                        // trim, the API, the keyboard helper or navigation. In each case the
                        // result sent back is Unsuccessful rather than an API code.
                        HandleError(ex, "ExecuteButtonTappedCommand", this.GetType().ToString());

                        NavigationParameters param = new NavigationParameters();
                        param.Add("siteInvitationResult", (int)Common.Constants.SiteInvitationResult.Unsuccessful);
                        await NavigationService.GoBackAsync(param);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async Task<int> SendInvitation()
        {
            // Without internet access the API is not called. Unsuccessful is returned directly and
            // passed back like any other result.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return (int)Common.Constants.SiteInvitationResult.Unsuccessful;

            Logger.LogEvent("Calling API to invite user to site", "SendInvitation", this.GetType().ToString());
            return await _apiService.InviteUserToSite(SiteInvitation);
        }

    }
}
