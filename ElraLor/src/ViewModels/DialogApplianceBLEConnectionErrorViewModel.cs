/*
 * Backs an error dialog whose only command navigates back one page, with a guard so that
 * overlapping taps cause at most one navigation.
 */
using System.Windows.Input;
using Prism.Navigation;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// Tells the user that pairing with the appliance failed; OK closes it and returns nothing.
    /// </summary>
    public class DialogApplianceBLEConnectionErrorViewModel : BaseViewModel
    {
        public ICommand CloseCommand { get; set; }

        public DialogApplianceBLEConnectionErrorViewModel(INavigationService navigationService) : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                // This is cleared before the await, so taps that arrive while GoBackAsync runs are
                // ignored. The finally restores it even if navigation throws; without that, the
                // command would stay disabled.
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
