/*
 * Backs a dialog of choices that returns the text of the tapped item to the previous page.
 * ContextItemTappedCommand turns its command parameter into a string and goes back with it under
 * "contextItemSelected". CancelCommand goes back with no parameters. Neither command catches
 * exceptions, but each restores CanNavigate in its finally block.
 */
using System;
using System.Windows.Input;
using ElraLor.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogWifiContextViewModel : BaseViewModel
    {
        #region Commands

        public ICommand ContextItemTappedCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        #endregion

        #region Constructors

        public DialogWifiContextViewModel(INavigationService navigationService) : base(navigationService)
        {
            ContextItemTappedCommand = new Command(ExecuteContextItemTappedCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
        }

        /// <summary>
        /// Reads no parameters, because the dialog needs no input.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {

        }
        #endregion

        #region Command Implementations

        async void ExecuteContextItemTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The value sent is the ToString result of the command parameter, so the
                    // view's CommandParameter decides it. A null parameter throws here, before any
                    // navigation.
                    NavigationParameters param = new NavigationParameters
                    {
                        {"contextItemSelected", obj.ToString() },
                    };

                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }


        /// <summary>
        /// Without parameters, the receiver can tell a cancel apart by the missing
        /// "contextItemSelected" key.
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
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion
    }
}
