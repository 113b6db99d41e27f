/*
 * Full-screen page without a navigation bar that preloads a compiled background image and consumes
 * the hardware back button.
 */
using System;
using ElraLor.Common.Utils;
using FFImageLoading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddZoneSuccess : ContentPage
    {
        public AddZoneSuccess()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar (this, false);

            try
            {
                // A preload failure is only logged, so page construction still completes.
                ImageService.Instance?.LoadCompiledResource("bg_solid")?.Preload();
            }
            catch (Exception ex)
            {
                Common.Utils.Logger.LogException(ex, "Error preloading images", typeof(AddZoneSuccess).ToString(), "");
            }
        }

        /// <summary>
        /// Returning true marks the press handled, so the page is not popped.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //Nothing to do (do not repass to parent)
            return true;
        }
    }
}
