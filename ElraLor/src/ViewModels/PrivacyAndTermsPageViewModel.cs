/*
 * Backs a page of legal links, with one command that goes back to the previous page and four that
 * each hand a fixed web address to the platform through Device.OpenUri. Every handler uses the
 * base class's CanNavigate flag as a re-entry guard. The handler clears the flag before acting and
 * restores it in a finally block, so a tap that arrives while an action is still running is
 * ignored. Failures are logged and swallowed and are never shown to the user.
 */
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using Prism.Commands;
using ElraLor.Model;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class PrivacyAndTermsPageViewModel : BaseViewModel
    {
        IAPIService _apiService;

        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand PrivacyCommand { get; set; }
        public ICommand TermsAndConditionsCommand { get; set; }
        public ICommand LegalCommand { get; set; }
        public ICommand CookieCommand { get; set; }

        public PrivacyAndTermsPageViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            _apiService = apiService;

            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            // The lambda and method-group forms used here behave the same: each handler receives
            // the command parameter and ignores it.
            PrivacyCommand = new Command(obj => ExecutePrivacyCommand(obj));
            TermsAndConditionsCommand = new Command(obj => ExecuteTermsAndConditions(obj));
            LegalCommand = new Command(ExecuteLegalCommand);
            CookieCommand = new Command(ExecuteCookieCommand);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(PrivacyAndTermsPageViewModel).ToString(), "");
            }
           
        }

        private async void BackToSettingsPage(object obj)
        {
            // While another navigation is in progress CanNavigate is false, so this tap is dropped
            // rather than queued.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(BackToSettingsPage), typeof(PrivacyAndTermsPageViewModel).ToString(), "");
                }
                finally
                {
                    // Restored in finally so that a failed GoBackAsync does not leave every
                    // command on the page disabled.
                    CanNavigate = true;
                }
            }
        }

        private void ExecutePrivacyCommand(object obj)
        {
            if (CanNavigate)
            {
                // OpenUri is called synchronously, so the flag is cleared and restored within this
                // one call and only blocks commands that run during it.
                CanNavigate = false;
                try
                {
                    try
                    {
                        Device.OpenUri(new Uri("https://www.heating-app.example/iot/privacy-policy"));
                    }
                    catch (Exception ex)
                    {
                        // Any exception raised while opening the address is logged, and the
                        // command then finishes normally.
                        Logger.LogException(ex, nameof(ExecutePrivacyCommand), typeof(PrivacyAndTermsPageViewModel).ToString(), "");
                    }
                }
                finally
                {
                    // Runs whether or not OpenUri threw, so the other links stay usable.
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteTermsAndConditions(object obj)
        {
            if (CanNavigate)
            {
                // Same guard pattern as the privacy link: clear, open, then restore in finally.
                CanNavigate = false;
                try
                {
                    try
                    {
                        Device.OpenUri(new Uri("https://www.heating-app.example/iot/controls-terms"));
                    }
                    catch (Exception ex)
                    {
                        // Logged under this method's name so failures can be told apart from the
                        // other links.
                        Logger.LogException(ex, nameof(ExecuteTermsAndConditions), typeof(PrivacyAndTermsPageViewModel).ToString(), "");
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteLegalCommand(object obj)
        {
            if (CanNavigate)
            {
                // Same guard pattern as the other links, for the legal page address.
                CanNavigate = false;
                try
                {
                    try
                    {
                        Device.OpenUri(new Uri("https://www.heating-brand.example/legal"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, nameof(ExecuteLegalCommand), typeof(PrivacyAndTermsPageViewModel).ToString(), "");
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteCookieCommand(object obj)
        {
            if (CanNavigate)
            {
                // Same guard pattern as the other links, for the cookie policy address.
                CanNavigate = false;
                try
                {
                    try
                    {
                        Device.OpenUri(new Uri("https://www.heating-app.example/iot/cookie-policy"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, nameof(ExecuteCookieCommand), typeof(PrivacyAndTermsPageViewModel).ToString(), "");
                    }
                }
                finally
                {
                    // Restoring here keeps the page responsive after an OpenUri failure.
                    CanNavigate = true;
                }
            }
        }
    }
}
