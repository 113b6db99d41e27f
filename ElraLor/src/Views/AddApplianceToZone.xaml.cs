/*
 * Xamarin.Forms page loaded from compiled XAML, shown without a navigation bar and kept open when
 * the hardware back button is pressed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddApplianceToZone : ContentPage
    {
        public AddApplianceToZone()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page is not popped.
            return true;
        }
    }
}
