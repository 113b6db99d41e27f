/*
 * Shows a confirmation for taking a site user's access away and reports the answer to the page
 * that opened it. OnNavigatingTo reads a DirectSiteUser from the "siteUser" parameter and fills
 * DetailText from the user's full name and site name for the view. Both commands close the popup
 * with GoBackAsync and share the CanNavigate flag from BaseViewModel. The flag is cleared before
 * navigating and set again in finally, so a second tap while a navigation is pending does nothing.
 */
using System;
using System.Windows.Input;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using Xamarin.Forms;
using ElraLor.Common.Utils;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// Confirmation popup for removing a user's access to a site. It returns "removeUser" = true
    /// only when the user confirms.
    /// </summary>
    public class DialogDeleteUserViewModel : BaseViewModel
    {
        public ICommand CancelCommand { get; set; }
        public ICommand RemoveAccessCommand { get; set; }

        /// <summary>
        /// Set once from the navigation parameters. This view model reads it only to build
        /// DetailText.
        /// </summary>
        private DirectSiteUser _SiteUser;
        public DirectSiteUser SiteUser
        {
            get => _SiteUser;
            set => SetProperty(ref _SiteUser, value);
        }

        private string _DetailText;
        public string DetailText
        {
            get => _DetailText;
            set => SetProperty(ref _DetailText, value);
        }

        public DialogDeleteUserViewModel(
            INavigationService navigationService
            ) : base(navigationService)
        {
            CancelCommand = new Command(ExecuteCancelCommand);
            RemoveAccessCommand = new Command(ExecuteRemoveAccessCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                // Without the "siteUser" key, SiteUser and DetailText stay null.
                if (parameters.ContainsKey("siteUser"))
                {
                    SiteUser = parameters.GetValue<DirectSiteUser>("siteUser");
                    // The resource string is expected to hold placeholders {0} for the user's full
                    // name and {1} for the site name.
                    DetailText = String.Format(LanguageResources.RemoveSiteAccessDetail, SiteUser.FullName, SiteUser.SiteName);
                }
            }
            catch (Exception ex)
            {
                // If the parameter holds null, reading FullName throws and ends up here, leaving
                // DetailText unset.
                Logger.LogException(ex, "OnNavigatingTo", this.GetType().ToString(), "");
            }
        }

        /// <summary>
        /// Cancel goes back with no parameters. Callers should treat a missing "removeUser" key as
        /// "keep access".
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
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
                    Logger.LogException(ex, "ExecuteCancelCommand", this.GetType().ToString(), "");
                }
                finally
                {
                    // Reset even when GoBackAsync throws, so the buttons work again after a failed
                    // navigation.
                    CanNavigate = true;
                }
            }
        }
        private async void ExecuteRemoveAccessCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    // Only the value true is ever sent, and this confirm path is the only way the
                    // key reaches the caller.
                    param.Add("removeUser", true);

                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteRemoveAccessCommand", this.GetType().ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
