// Stand-in for Prism.Plugin.Popups 7.1: popup-aware navigation service registration and ClearPopupStackAsync.
using System;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Unity;
using Rg.Plugins.Popup.Services;
using Unity;

namespace Prism.Plugin.Popups
{
    public static class PopupRegistrationExtensions
    {
        /// <summary>Navigation then shows PopupPage targets on the popup stack, and their back/background closes go through navigation.</summary>
        public static IContainerRegistry RegisterPopupNavigationService(this IContainerRegistry containerRegistry)
        {
            ((UnityContainerExtension)containerRegistry).Instance.RegisterFactory<INavigationService>(c => new PageNavigationService(c, true));
            PopupNavigation.Instance.Popped -= PageNavigationService.OnPopupPopped;
            PopupNavigation.Instance.Popped += PageNavigationService.OnPopupPopped;
            return containerRegistry;
        }
    }
}

namespace Prism.Navigation
{
    public static class PopupNavigationServiceExtensions
    {
        /// <summary>Closes every popup, top first, each as a go-back with the parameters.</summary>
        public static Task<INavigationResult> ClearPopupStackAsync(this INavigationService navigationService, INavigationParameters parameters = null, bool animated = true)
        {
            return navigationService is PageNavigationService service
                ? service.ClearPopupStack(parameters, animated)
                : Task.FromResult<INavigationResult>(new NavigationResult(new NotSupportedException("Not a Prism navigation service.")));
        }
    }
}
