/*
 * View model for a page in an appliance-adding flow that offers to take ownership or cancel. The
 * site id comes in before the page is shown. Close opens the ConfirmCancel dialog, and the
 * dialog's answer comes back through OnNavigatedTo. A yes answer clears cached AddApplianceRequest
 * objects and returns with the site id. Take ownership moves on to AddApplianceName. The
 * CanNavigate flag is cleared while a command runs and restored in finally blocks, so repeated
 * taps are dropped.
 */
using Akavache;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Model;
using Prism.Navigation;
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class AddApplianceTakeOwnershipViewModel : BaseViewModel
    {
        DialogMessages _dialogMessages;

        public ICommand CloseCommand { get; set; }
        public ICommand TakeOwnershipCommand { get; set; }

        /// <summary>
        /// Stays Guid.Empty if the page is reached without a siteId parameter, and that value is
        /// then passed on when going back.
        /// </summary>
        Guid _SiteId { get; set; }

        public AddApplianceTakeOwnershipViewModel(INavigationService navigationService
            , DialogMessages dialogMessages
            ) : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            CloseCommand = new Command(ExecuteCloseCommand);
            TakeOwnershipCommand = new Command(ExecuteTakeOwnershipCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            if (parameters.ContainsKey("siteId"))
            {
                _SiteId = parameters.GetValue<Guid>("siteId");
            }
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The dialog's outcome arrives as a navigation parameter when this page becomes
            // current again.
            if (parameters.ContainsKey("message"))
            {
                DialogMessage status = parameters.GetValue<DialogMessage>("message");

                string strDillogResultOption = status.Result;

                // Results are matched by dialog title, so answers from any other dialog fall
                // through and are ignored.
                if (status.Title == _dialogMessages.ConfirmCancel.Title)
                {
                    switch (status.Result)
                    {
                        //YES BUTTON
                        case "Button2":
                            CanNavigate = false;
                            try
                            {
                                // Clears the in-memory AddApplianceRequest entries so the partly
                                // entered appliance is discarded before leaving the flow.
                                await BlobCache.InMemory.
                                InvalidateAllObjects<AddApplianceRequest>().
                                GetAwaiter();

                                // This only schedules the navigation, so the finally below
                                // restores CanNavigate before the navigation has finished.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await GoBackToRootOrOverview(_SiteId,false,true);
                                });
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

        private async void ExecuteCloseCommand(object obj)
        {
            // While a dialog or navigation is already running, taps are ignored; finally restores
            // the flag even if the dialog call throws.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await ShowDialogMessage(_dialogMessages.ConfirmCancel);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteTakeOwnershipCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var loadFromCacheParam = new NavigationParameters();
                    // Only this flag is passed on; the stored site id is not forwarded to
                    // AddApplianceName.
                    loadFromCacheParam.Add("loadFromCache", true);
                    // A failed navigation is logged and not rethrown, so the user stays on this
                    // page.
                    await NavigationService.NavigateAsync("AddApplianceName", loadFromCacheParam);
                }
                catch (Exception ex)
                {
                    //write to log file.
                    Logger.LogException(ex, "ExecuteTakeOwnershipCommand", typeof(AddApplianceTakeOwnershipViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }


    }
}
