/*
 * Full-screen confirmation page without a navigation bar that preloads one background image and
 * blocks the hardware back button.
 */
using ElraLor.Common.Utils;
using FFImageLoading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CopyScheduleSuccess : ContentPage
    {
        public CopyScheduleSuccess()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            try
            {
                // Preload failures are logged below, so the page still opens.
                ImageService.Instance?.LoadCompiledResource("bg_solid")?.Preload();
            }
            catch (System.Exception ex)
            {
                Common.Utils.Logger.LogException(ex, "Error preloading images", typeof(CopyScheduleSuccess).ToString());
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // True marks the press handled, so the page stays.
            return true;
        }
    }
}
