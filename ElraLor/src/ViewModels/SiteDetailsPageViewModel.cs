/*
 * Shows a site passed in by navigation and offers two ways out: editing the site on the
 * AddEditSite page or going back to the hub settings page. OnNavigatedTo stores the site and
 * copies its name into SiteName, and both commands read SelectedSite when building their
 * navigation parameters. The commands share the CanNavigate flag, so taps are ignored while a
 * navigation is in progress.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Model;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class SiteDetailsPageViewModel : BaseViewModel
    {
        public SiteDetailsPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            NavigateBackToHubSettingsCommand = new Command(BackToHubSettingsPage);
            NavigateToEditNameCommand = new Command(GoToEditNamePage);
        }

        public ICommand NavigateBackToHubSettingsCommand { get; set; }
        public ICommand NavigateToEditNameCommand { get; set; }

        private DirectSite _SelectedSite;
        public DirectSite SelectedSite
        {
            get { return _SelectedSite; }
            set { SetProperty(ref _SelectedSite, value); }
        }

        private string _SiteAddress;
        public string SiteAddress
        {
            get { return _SiteAddress; }
            set { SetProperty(ref _SiteAddress, value); }
        }

        private string _SiteName;
        public string SiteName
        {
            get { return _SiteName; }
            set { SetProperty(ref _SiteName, value); }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // When the page is shown again without a site parameter, SelectedSite keeps its
            // earlier value and SiteName is refreshed from it.
            if (parameters.ContainsKey("site"))
            {
                SelectedSite = parameters.GetValue<DirectSite>("site");
            }
            
           if(SelectedSite != null)
            {
                SiteName = SelectedSite.Name;
            }
        }

        private async void GoToEditNamePage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                            // Sends the result of JsonCloneExtension.Clone on the site rather than
                            // SelectedSite itself, plus loadFromCache set to true for the edit
                            // page.
                            NavigationParameters param = new NavigationParameters
                            {
                                { "site", JsonCloneExtension.Clone<DirectSite>(SelectedSite) },
                                { "loadFromCache", true }
                            };
                            await NavigationService.NavigateAsync("AddEditSite", param);
                }

                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(GoToEditNamePage), typeof(SiteDetailsPageViewModel).ToString());

                }
                finally
                {
                    // Reset in finally so a failed navigation does not leave both commands
                    // blocked.
                    CanNavigate = true;
                }
            }
        }

        private async void BackToHubSettingsPage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Hands the current site back under the key SelectedSite, not under site.
                    NavigationParameters param = new NavigationParameters
                    {
                        { "SelectedSite", SelectedSite }
                    };
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(BackToHubSettingsPage), typeof(SiteDetailsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
