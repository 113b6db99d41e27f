/*
 * Shows a full-screen page with no navigation bar, warms FFImageLoading's cache with the compiled
 * "bg_solid" image on construction, logging rather than throwing on failure, and blocks the
 * hardware back button.
 */
using ElraLor.Common.Utils;
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Work;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetScheduleSuccess : ContentPage
    {
        public SetScheduleSuccess()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            try
            {
                // Preload main background image
                var image = ImageService.Instance?.LoadCompiledResource("bg_solid");
                image?.Preload();
            }
            catch (System.Exception ex)
            {
                // A failed preload is only logged, so the page still builds.
                Logger.LogException(ex, "Error preloading images", typeof(SetScheduleSuccess).ToString(), "");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so Xamarin.Forms does not pop this page.
            return true;
        }
    }
}
