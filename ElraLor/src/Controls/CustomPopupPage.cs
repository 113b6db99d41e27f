using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace ElraLor.Controls
{
    public partial class CustomPopupPage : PopupPage
    {
        // The overlay is the root Grid of the subclass layout, else the popup page itself.
        private VisualElement backgroundGrid => (VisualElement)(Content as Grid) ?? this;

        /// <summary>
        /// Sets a faint tinted overlay when the popup starts appearing.
        /// </summary>
        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
            this.backgroundGrid.BackgroundColor = new Color(0.3019607843137255, 0.24705882352941178, 0.4117647058823529, 0.1);
        }

        /// <summary>
        /// Clears the overlay to fully transparent as the popup leaves.
        /// </summary>
        protected override void OnDisappearingAnimationBegin()
        {
            base.OnDisappearingAnimationBegin();
            this.backgroundGrid.BackgroundColor = Color.FromRgba(0, 0, 0, 0.0);
        }
    }
}
