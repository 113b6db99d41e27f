/*
 * Collects a Wi-Fi password in a dialog and returns it to the previous page once it passes
 * validation. One command serves both buttons. A parameter whose text is "Connect" trims and
 * validates the password; any other parameter closes the dialog without a result. The password
 * lives on an ApplianceNetworkSettings instance created with the view model, and its
 * ValidateProperty result decides whether the dialog closes with a value.
 */
using System;
using System.Windows.Input;
using ElraLor.Common.Utils;
using ElraLor.Model;
using Prism.Navigation;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogWifiPasswordInputViewModel : BaseViewModel
    {
        #region Commands
        public ICommand ButtonTappedCommand { get; set; }
        #endregion


        #region Properties
        /// <summary>
        /// Created with the view model, so the bindings have a target before anything is typed.
        /// </summary>
        private ApplianceNetworkSettings _ApplianceNetworkSettings = new ApplianceNetworkSettings();
        public ApplianceNetworkSettings ApplianceNetworkSettings
        {
            get { return _ApplianceNetworkSettings; }
            set { SetProperty(ref _ApplianceNetworkSettings, value); }
        }
        #endregion



        #region Constructors

        public DialogWifiPasswordInputViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }
        #endregion

        #region Command Implementations

        async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The comparison is exact and case-sensitive, so the view must pass exactly
                    // "Connect".
                    if (obj.ToString() == "Connect")
                    {
                        // The trimmed value is written back before validation, so both the check
                        // and the result use it. For example, " home1234 " becomes "home1234".
                        // WifiPassword must be non-null here.
                        ApplianceNetworkSettings.WifiPassword = ApplianceNetworkSettings.WifiPassword.Trim();
                        // If validation fails, nothing navigates and the dialog stays open;
                        // finally still restores CanNavigate.
                        if (ApplianceNetworkSettings.ValidateProperty("WifiPassword"))
                        {
                            NavigationParameters param = new NavigationParameters
                            {
                                {"wifiPassword", ApplianceNetworkSettings.WifiPassword},
                            };

                            await NavigationService.GoBackAsync(param);
                        }
                    }
                    else
                    {
                        // Any other button returns with no "wifiPassword" key.
                        await NavigationService.GoBackAsync();
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion
    }
}
