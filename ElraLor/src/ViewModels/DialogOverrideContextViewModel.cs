/*
 * Backs a context menu whose choice is returned as a plain integer. A tapped item's command
 * parameter is converted with Convert.ToInt32 and sent back as "contextItemSelected". Cancel goes
 * back with no parameters, so the caller receives no such key. Both commands clear CanNavigate
 * until navigation completes.
 */
using System;
using System.Windows.Input;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogOverrideContextViewModel : BaseViewModel
    {
        public ICommand ContextItemTappedCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public DialogOverrideContextViewModel(
            INavigationService navigationService
            ) : base(navigationService)
        {

            ContextItemTappedCommand = new Command(ExecuteContextItemTappedCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
            
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
           
        }

        private async void ExecuteContextItemTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    // The caller interprets the index, so a parameter of "2" simply returns 2. A
                    // non-numeric parameter throws here, before any navigation.
                    param.Add("contextItemSelected", Convert.ToInt32(obj));
                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        private async void ExecuteCancelCommand(object obj)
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
    }
}
