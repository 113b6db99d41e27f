/*
 * Collects a Wi-Fi network name in a dialog and returns it to the previous page once it passes
 * validation. One command handles both buttons. A parameter whose text is "OK" trims and validates
 * the SSID; any other parameter closes the dialog without a result. The SSID is held on an
 * ApplianceNetworkSettings instance created with the view model, and its ValidateProperty result
 * decides whether a value is returned.
 */
using System;
using System.Windows.Input;
using ElraLor.Common.Utils;
using ElraLor.Model;
using Prism.Navigation;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogWifiSSIDInputViewModel : BaseViewModel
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

        public DialogWifiSSIDInputViewModel(INavigationService navigationService) : base(navigationService)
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
                    // "OK".
                    if (obj.ToString() == "OK")
                    {
                        // The trimmed value replaces the typed one before validation. For example,
                        // " Office " becomes "Office". SSID must be non-null here.
                        ApplianceNetworkSettings.SSID = ApplianceNetworkSettings.SSID.Trim();
                        // If validation fails, nothing navigates and the dialog stays open;
                        // finally still restores CanNavigate.
                        if (ApplianceNetworkSettings.ValidateProperty("SSID"))
                        {
                            NavigationParameters param = new NavigationParameters
                            {
                                {"wifiSSID", ApplianceNetworkSettings.SSID},
                            };

                            await NavigationService.GoBackAsync(param);
                        }
                    }
                    else
                    {
                        // Any other button returns with no "wifiSSID" key.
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
