/*
 * Shows the terms and conditions and tells the calling page whether the user accepted them.
 * Accepting starts the API call that records acceptance on a background task and then closes the
 * popup. Cancelling just closes it. The link command opens the terms page outside the app and
 * leaves the popup open. All three commands share the CanNavigate flag from BaseViewModel, which
 * is cleared on entry and restored in finally, so repeated taps are ignored while one command is
 * running.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// Terms and conditions popup. It returns "termsResult" true on accept and false on cancel.
    /// </summary>
    public class DialogMessageTermsViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only inside the background task started by the accept command.
        /// </summary>
        private IAPIService _apiService;
        
        public ICommand AcceptButtonCommand { get; set; }
        public ICommand CancelButtonCommand { get; set; }
        public ICommand TermsLinkCommand { get; set; }

        public DialogMessageTermsViewModel(
            INavigationService navigationService,
            IAPIService apiService
            ) : base(navigationService)
        {
            _apiService = apiService;

            AcceptButtonCommand = new Command(ExecuteAcceptButtonCommand);
            CancelButtonCommand = new Command(ExecuteCancelButtonCommand);
            TermsLinkCommand = new Command(ExecuteTermsLinkCommand);
        }

        /// <summary>
        /// No parameters are read, because the popup needs no input from the caller.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {

        }

        private async void ExecuteAcceptButtonCommand(object obj)
        {
            if (CanNavigate)
            {
                // Cleared before the task starts, so a double tap cannot start two acceptance
                // calls while the popup is closing.
                CanNavigate = false;
                try
                {
                    // The acceptance call runs in the background and is not awaited. The popup
                    // closes and reports true straight away, even if the API call later fails.
                    // Failures are only logged.
                    Task.Factory.StartNew(async () =>
                    {
                        // Exceptions are caught inside the lambda because the task returned by
                        // StartNew is discarded and nothing observes it. An error that escaped the
                        // lambda would not reach this method's logging.
                        try
                        {
                            Logger.LogEvent("Calling API to accept terms and conditons", "ExecuteAcceptButtonCommand", this.GetType().ToString());
                            await _apiService.AcceptTermsAndConditions();
                        }
                        catch(Exception ex)
                        {
                            Logger.LogException(ex, "ExecuteAcceptButtonCommand", this.GetType().ToString(), "");
                        }
                    });

                    NavigationParameters param = new NavigationParameters();
                    param.Add("termsResult", true);
                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    // Restored after GoBackAsync finishes. It does not wait for the background
                    // task.
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteCancelButtonCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    // An explicit false is sent, so the caller receives the "termsResult" key from
                    // both buttons.
                    param.Add("termsResult", false);
                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// This method is synchronous, so the CanNavigate guard only blocks re-entry while OpenUri
        /// runs.
        /// </summary>
        private void ExecuteTermsLinkCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        // The platform opens the fixed terms address in its own handler. Any
                        // exception is logged and nothing else changes.
                        Device.OpenUri(new Uri("https://www.terms.example/iot/controls-tsandcs"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "ExecuteTermsLinkCommand", this.GetType().ToString(), "");
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
