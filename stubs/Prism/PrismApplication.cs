// Stand-in for Prism.Forms 7.1's PrismApplicationBase and Prism.Unity.Forms' PrismApplication: container, navigation, app lifecycle.
using System;
using Prism.AppModel;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Unity;
using Unity;
using Xamarin.Forms;

namespace Prism
{
    public abstract class PrismApplicationBase : Application
    {
        protected PrismApplicationBase(IPlatformInitializer platformInitializer)
        {
            var container = new UnityContainerExtension();
            Container = container;
            // Only these two are registered; Prism also registers its other services, such as
            // IEventAggregator and IPageDialogService.
            container.RegisterInstance(typeof(IContainerProvider), container);
            container.Instance.RegisterFactory<INavigationService>(c => new PageNavigationService(c, false));
            ModalPopped += (sender, e) => PageNavigationService.OnModalPopped(e.Modal);
            platformInitializer?.RegisterTypes(container);
            RegisterTypes(container);
            NavigationService = container.Resolve<INavigationService>();
            OnInitialized();
        }

        public static new PrismApplicationBase Current => Application.Current as PrismApplicationBase;

        public IContainerProvider Container { get; }

        protected INavigationService NavigationService { get; set; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected override void OnResume() => ForCurrentPage(a => a.OnResume());

        protected override void OnSleep() => ForCurrentPage(a => a.OnSleep());

        // The current page (popups aside) and its view model hear of sleep and resume.
        static void ForCurrentPage(Action<IApplicationLifecycleAware> action)
        {
            var page = PageNavigationService.TopPage(false);
            if (page != null)
            {
                PageNavigationService.Invoke(page, action);
            }
        }
    }
}

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer platformInitializer = null) : base(platformInitializer)
        {
        }
    }
}
