/*
 * View model for a popup that keeps the navigation service and adds no commands or state to its
 * base class.
 */
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;


namespace ElraLor.ViewModels
{
    public class PopupNoInternetViewModel : BaseViewModel
    {
        INavigationService _navigationService { get; }

        public PopupNoInternetViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
           
        }
    }
}
