/*
 * A tap on a menu item sends its command parameter here. The parameter is converted to an int, and
 * the dialog closes with the matching ApplianceContextResultCodes value, or with no parameters
 * when the number is not one of those codes. The CanNavigate flag drops taps that arrive while a
 * navigation is still running.
 */
using System;
using System.Windows.Input;
using ElraLor.Common.Constants;
using Prism.Navigation;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// Appliance action menu; items 0-3 return their action under "applianceContextResult", 4 cancels.
    /// </summary>
    public class DialogApplianceContextViewModel : BaseViewModel
    {
        public ICommand ContextItemTappedCommand { get; set; }

        public DialogApplianceContextViewModel(INavigationService navigationService) : base(navigationService)
        {
            ContextItemTappedCommand = new Command(ExecuteContextItemTappedCommand);
        }

        async void ExecuteContextItemTappedCommand(object obj)
        {
            // CanNavigate is shared through BaseViewModel. The finally block restores it even when
            // the conversion or the navigation throws.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A string parameter "2" gives 2. A parameter that is not numeric throws here,
                    // and the dialog then stays open.
                    int item = Convert.ToInt32(obj);

                    // The XAML's parameters follow the order of ApplianceContextResultCodes.
                    if (Enum.IsDefined(typeof(ApplianceContextResultCodes), item))
                    {
                        await NavigationService.GoBackAsync(new NavigationParameters { { "applianceContextResult", (ApplianceContextResultCodes)item } });
                    }
                    else
                    {
                        // Any number outside the enum, such as 4, closes the dialog without
                        // "applianceContextResult", which the caller reads as a cancel.
                        await NavigationService.GoBackAsync();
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
