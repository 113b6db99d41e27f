/*
 * Full-screen page without a navigation bar that preloads the bg_solid image when built and blocks
 * the hardware back button.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElraLor.Common.Utils;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferOwnershipSuccess : ContentPage
    {
        public TransferOwnershipSuccess()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Preload errors are only logged, so the page still constructs.
            try
            {
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("bg_solid")?.Preload();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Error preloading images", typeof(TransferOwnershipSuccess).ToString());
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so it never pops this page.
            return true;
        }
    }
}
