/*
 * Shows a full-screen page without a navigation bar, preloads a background image when built, and
 * ignores the hardware back button.
 */
using System;
using ElraLor.Common.Utils;
using FFImageLoading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveApplianceSuccess : ContentPage
    {
        public MoveApplianceSuccess()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            try
            {
                // Any exception here is only logged, so a failed preload never stops the page from
                // opening.
                ImageService.Instance?.LoadCompiledResource("bg_solid")?.Preload();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Error preloading images", typeof(MoveApplianceSuccess).ToString(), "");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page stays open.
            return true;
        }
    }
}
