/*
 * Tab base view model that raises IsActiveChanged whenever Prism sets IsActive, so subclasses can
 * react when their tab is shown or hidden.
 */
using System;
using Prism;
using Prism.Navigation;

namespace ElraLor.ViewModels
{
    public class TabBaseViewModel : BaseViewModel, IActiveAware, INavigatingAware, IDestructible
    {
        bool _isActive;

        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }

        public TabBaseViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        protected virtual void RaiseIsActiveChanged()
        {
            // Copying the delegate first means a handler unsubscribing at the same moment cannot
            // leave a null to invoke.
            var activeChangedHandler = IsActiveChanged;
            activeChangedHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
