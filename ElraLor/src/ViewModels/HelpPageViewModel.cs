/*
 * Backs the help page, which offers a return to settings and three commands that each open a web
 * address in the device's default handler through Device.OpenUri. Every command runs only while
 * CanNavigate is true, clears it while working and restores it in finally, so repeated taps are
 * dropped and any exception is logged and not thrown.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Resx;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class HelpPageViewModel : BaseViewModel
    {     
        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand FAQCommand { get; set; }
        public ICommand TutorialsCommand { get; set; }
        public ICommand ContactCommand { get; set; }

        public HelpPageViewModel(INavigationService navigationService)
         : base(navigationService)
        {
            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            FAQCommand = new Command(LaunchFAQ);
            TutorialsCommand = new Command(LaunchTutorials);
            ContactCommand = new Command(LaunchContact);
        }

        /// <summary>
        /// Returns to the previous page without parameters; CanNavigate blocks a second tap while
        /// GoBackAsync is running.
        /// </summary>
        private async void BackToSettingsPage(object obj)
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
                    Logger.LogException(ex, "BackToSettingsPage", typeof(HelpPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }


        }

        /// <summary>
        /// Device.OpenUri hands the address to the platform and returns without waiting, so
        /// CanNavigate is cleared only for the duration of the call.
        /// </summary>
        private void LaunchFAQ(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A malformed address would make the Uri constructor throw UriFormatException,
                    // which the catch logs.
                    Device.OpenUri(new Uri("https://support.example/faq/"));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "LaunchFAQ", typeof(HelpPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Follows the same guard, open and log sequence as LaunchFAQ, logged under its own method
        /// name.
        /// </summary>
        private void LaunchTutorials(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Device.OpenUri(new Uri("https://support.example/faq/"));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "LaunchTutorials", typeof(HelpPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Follows the same guard, open and log sequence as LaunchFAQ, logged under its own method
        /// name.
        /// </summary>
        private void LaunchContact(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Device.OpenUri(new Uri("https://support.example/faq/"));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "LaunchContact", typeof(HelpPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
