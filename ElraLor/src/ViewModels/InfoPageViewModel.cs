/*
 * Shows the app version on an info page and provides a back command plus a hidden toggle. Five
 * taps in a row, each less than one second after the previous one, flip the
 * "ShowEnvironmentOverlay" preference, which defaults to true. While that preference is on, the
 * version text also shows the configured environment overlay. Each flip shows a toast, sends a
 * ShowHideEnvironmentMessage through MessagingCenter to any subscribers, and rebuilds the version
 * text.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{

    public class InfoPageViewModel : BaseViewModel
    {
        private Configuration.IConfiguration _configuration;
        private string _versionNumber;
        /// <summary>
        /// A null value means no tap sequence is in progress, so the next tap is accepted no matter
        /// how much time has passed.
        /// </summary>
        private DateTime? LastTap = null;
        private const int NumberOfTapsRequired = 5;
        private const int ToleranceInMs = 1000;
        /// <summary>
        /// Counts the taps accepted in the current sequence. It returns to 0 after a toggle, or to
        /// 1 when a sequence starts again.
        /// </summary>
        private byte NumberOfTaps = 0;

        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand HideShowEnvironmentOverlayCommand { get; set; }

        public string VersionNumber
        {
            get
            {
                return _versionNumber;
            }
            set
            {
                SetProperty(ref _versionNumber, value);
            }
        }

        public InfoPageViewModel(INavigationService navigationService, Configuration.IConfiguration configuration)
            : base(navigationService)
        {
            _configuration = configuration;

            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            HideShowEnvironmentOverlayCommand = new Command(ExecuteHideShowEnvironmentOverlayCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // Rebuilt on every visit so the text matches the current preference.
            UpdateVersionNumber();
        }

        private void UpdateVersionNumber()
        {
            try
            {
                // The default of true means the overlay stays in the text until it is first turned
                // off.
                if (Preferences.Get("ShowEnvironmentOverlay", true))
                {
                    VersionNumber = $"v {AppInfo.VersionString} {_configuration.EnvironmentOverlay}";
                }
                else
                {
                    VersionNumber = $"v {AppInfo.VersionString}";
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(InfoPageViewModel).ToString());
            }
        }

        #region #COMMANDS#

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
                    Logger.LogException(ex, "BackToSettingsPage", typeof(InfoPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteHideShowEnvironmentOverlayCommand(object obj)
        {
            // Trace: the first tap finds LastTap null and raises the count to 1. Taps 2 to 4, each
            // under 1000 ms after the last, raise it to 4. The fifth quick tap finds 4, equal to
            // the required count minus one, and toggles. A gap of 1000 ms or more counts the new
            // tap as the first of a fresh sequence.
            if (!LastTap.HasValue || (DateTime.Now - LastTap.Value).TotalMilliseconds < ToleranceInMs)
            {
                if (NumberOfTaps == NumberOfTapsRequired - 1)
                {
                    try
                    {
                        // Reads the current value, with the same default of true, and writes back
                        // its opposite. The message carries the new value so subscribers can act
                        // on it.
                        if (Preferences.Get("ShowEnvironmentOverlay", true))
                        {
                            Preferences.Set("ShowEnvironmentOverlay", false);
                            ShowToast(Resx.LanguageResources.EnvironmentOverlayWillBeHiddenIfApplicable);
                            MessagingCenter.Send(new ShowHideEnvironmentMessage { ShowEnvironmentOverlay = false }, MessageCenterTypes.ShowHideEnvironment);
                        }
                        else
                        {
                            Preferences.Set("ShowEnvironmentOverlay", true);
                            ShowToast(Resx.LanguageResources.EnvironmentOverlayWillShowIfApplicable);
                            MessagingCenter.Send(new ShowHideEnvironmentMessage { ShowEnvironmentOverlay = true }, MessageCenterTypes.ShowHideEnvironment);
                        }

                        UpdateVersionNumber();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "ExecuteHideShowEnvironmentOverlayCommand", typeof(InfoPageViewModel).ToString());
                    }
                    finally
                    {
                        CanNavigate = true;
                    }

                    // Resetting both fields means the next tap starts a new five-tap sequence.
                    NumberOfTaps = 0;
                    LastTap = null;
                }
                else
                {
                    NumberOfTaps++;
                    LastTap = DateTime.Now;
                }
            }
            else
            {
                NumberOfTaps = 1;
                LastTap = DateTime.Now;
            }
        }

        /// <summary>
        /// The toast is built and shown on the main thread through the inherited _dialogs, at the
        /// top of the screen with a fixed icon. Any exception inside is discarded and does not
        /// reach the caller.
        /// </summary>
        protected void ShowToast(string message, int duration = 5000)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    ToastConfig t = new ToastConfig(message);
                    t.SetDuration(5000);
                    t.SetPosition(ToastPosition.Top);
                    t.Icon = "ic_small_danger_white";

                    _dialogs.Toast(t);

                    await Task.Delay(2000);
                }
                catch
                {
                }
            });
        }

        #endregion
    }

}
