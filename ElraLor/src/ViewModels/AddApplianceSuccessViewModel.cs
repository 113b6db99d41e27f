/*
 * Shows the appliance that was just added, taken from the "applianceAdded" navigation parameter,
 * and keeps the site id from "siteId". Both commands first remove the cached AddApplianceRequest
 * so that a new add flow does not pick up the old request. Close returns to the root or the site
 * overview, and the add command opens AddApplianceVerifyPage with the same site id. CanNavigate is
 * cleared while a command runs, so repeated taps are ignored.
 */
using FFImageLoading;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Model;
using Prism.Navigation;
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using FFImageLoading.Work;
using Akavache;

namespace ElraLor.ViewModels
{
    public class AddApplianceSuccessViewModel : BaseViewModel
    {
        public ICommand CloseCommand { get; set; }
        public ICommand AddApplianceCommand { get; set; }

        private DirectAppliance _ApplianceDetails;
        public DirectAppliance ApplianceDetails
        {
            get { return _ApplianceDetails; }
            set { SetProperty(ref _ApplianceDetails, value); }
        }

        /// <summary>
        /// Set only when the "siteId" parameter is present; both commands pass it on.
        /// </summary>
        private Guid _SiteId { get; set; }


        public AddApplianceSuccessViewModel(INavigationService navigationService) : base (navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
            AddApplianceCommand = new Command(ExecuteAddApplianceCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            try
            {
                // Preloads the compiled "temp_circle" image; the null-conditionals make this do
                // nothing if the service or the load returns null.
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("temp_circle")?.Preload();

                if (parameters.ContainsKey("applianceAdded"))
                {
                    ApplianceDetails = parameters.GetValue<DirectAppliance>("applianceAdded");
                }

                if (parameters.ContainsKey("siteId"))
                {
                    _SiteId = parameters.GetValue<Guid>("siteId");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatingTo), this.GetType().ToString());
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), this.GetType().ToString());
            }
        }

        private async void ExecuteCloseCommand(object obj)
        {
            if (!CanNavigate)
                return;

            CanNavigate = false;
            try
            {
                // Removes only the "AddApplianceRequest" key, whereas cancelling on the name page
                // invalidates every cached object of this type.
                await BlobCache.InMemory.InvalidateObject<AddApplianceRequest>("AddApplianceRequest");

                // Queued and not awaited, so CanNavigate is re-enabled in the finally before the
                // navigation completes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await GoBackToRootOrOverview(_SiteId, false, true);
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteCloseCommand), this.GetType().ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }

        private async void ExecuteAddApplianceCommand(object obj)
        {
            if (!CanNavigate)
                return;

            CanNavigate = false;
            try
            {
                // Clears the finished request before the next appliance is started.
                await BlobCache.InMemory.InvalidateObject<AddApplianceRequest>("AddApplianceRequest");
                var navParams = new NavigationParameters();
                navParams.Add("siteId", _SiteId);
                // The site id is passed so the next add flow stays on the same site.
                await NavigationService.NavigateAsync("AddApplianceVerifyPage", navParams);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteAddApplianceCommand), this.GetType().ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }
}
