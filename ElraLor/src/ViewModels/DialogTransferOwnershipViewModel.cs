/*
 * Shows a confirmation dialog whose text names a site user and their site, and reports the user's
 * choice to the previous page. OnNavigatingTo takes the user from the "siteUser" parameter and
 * fills DetailText from a localized format string. The transfer command goes back with
 * "transferOwnership" set to true, while cancel goes back with no parameters. Both commands use
 * the CanNavigate guard, so a tap during a pending navigation is ignored.
 */
using System;
using System.Windows.Input;
using ElraLor.Common.Utils;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogTransferOwnershipViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only from the navigation parameter, so it stays null if "siteUser" was not passed.
        /// </summary>
        private DirectSiteUser _SiteUser;
        private string _DetailText;

        public ICommand CancelCommand { get; set; }
        public ICommand TransferOwnershipCommand { get; set; }

        public DirectSiteUser SiteUser
        {
            get { return _SiteUser; }
            set { SetProperty(ref _SiteUser, value); }
        }


        public string DetailText
        {
            get { return _DetailText; }
            set { SetProperty(ref _DetailText, value); }
        }


        public DialogTransferOwnershipViewModel(INavigationService navigationService) : base(navigationService)
        {
            CancelCommand = new Command(ExecuteCancelCommand);
            TransferOwnershipCommand = new Command(ExecuteTransferOwnershipCommand);
        }



        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("siteUser"))
                {
                    SiteUser = parameters.GetValue<DirectSiteUser>("siteUser");
                    // FullName fills the first placeholder of the localized format and SiteName
                    // the second. A null user throws here; the error is caught and logged, and
                    // DetailText is left unchanged.
                    DetailText = String.Format(LanguageResources.TransferOwnershipDetail, SiteUser.FullName, SiteUser.SiteName);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", typeof(DialogTransferOwnershipViewModel).ToString());
            }
        }


        /// <summary>
        /// Goes back with no parameters, so the receiving page finds no "transferOwnership" key.
        /// Only the transfer command sets that key.
        /// </summary>
        async void ExecuteCancelCommand(object obj)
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
                    Logger.LogException(ex, "ExecuteCancelCommand", typeof(DialogTransferOwnershipViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        async void ExecuteTransferOwnershipCommand(object obj)
        {
            // CanNavigate stays false while GoBackAsync runs and is restored in finally, even when
            // the navigation throws.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The result is only this flag; SiteUser is not sent back.
                    NavigationParameters param = new NavigationParameters
                    {
                        {"transferOwnership", true }
                    };
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteTransferOwnershipCommand", typeof(DialogTransferOwnershipViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
