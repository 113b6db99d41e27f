/*
 * Shows a confirmation page with no navigation bar, blocks the hardware back button and preloads
 * one background image.
 */
using System;
using ElraLor.Common.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddApplianceSuccess : ContentPage
    {
        public AddApplianceSuccess()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Preloading is best effort: a missing loader or resource skips it, and exceptions are
            // logged, so construction still succeeds.
            try
            {
                var imageLoader = FFImageLoading.ImageService.Instance;
                if (imageLoader == null) return;
                var compiledResource = imageLoader.LoadCompiledResource("bg_solid");
                compiledResource?.Preload();
            }
            catch (Exception e)
            {
                Common.Utils.Logger.LogException(e, "Error preloading images", typeof(AddApplianceSuccess).ToString(), "");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the user cannot leave the page that way.
            return true;
        }
    }
}
