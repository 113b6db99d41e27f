// Stand-in for Rg.Plugins.Popup's PopupPage: a ContentPage shown above the app on the popup stack.
using System;
using System.Linq;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// Unlike the library's page, no constructor here sets a dimmed background or a default
    /// ScaleAnimation, so Animation stays null unless assigned.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);

        public event EventHandler BackgroundClicked;

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public bool HasSystemPadding
        {
            get => (bool)GetValue(HasSystemPaddingProperty);
            set => SetValue(HasSystemPaddingProperty, value);
        }

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        /// <summary>Phone hook: a tap outside the popup's content; closes the popup when CloseWhenBackgroundIsClicked.</summary>
        public void SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (CloseWhenBackgroundIsClicked && PopupNavigation.Instance.PopupStack.Contains(this))
            {
                _ = PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        protected virtual void OnAppearingAnimationBegin()
        {
        }

        protected virtual void OnDisappearingAnimationBegin()
        {
        }

        // Unhandled, the back key closes the popup (see Popup.SendBackPressed).
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        internal void SendAppearingAnimationBegin() => OnAppearingAnimationBegin();

        internal void SendDisappearingAnimationBegin() => OnDisappearingAnimationBegin();
    }
}
