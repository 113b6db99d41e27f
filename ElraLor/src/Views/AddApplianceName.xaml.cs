/*
 * Builds a Xamarin.Forms page from compiled XAML that hides its navigation bar and cannot be left
 * with the back button.
 */
namespace ElraLor.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddApplianceName : ContentPage
    {

        public AddApplianceName()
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
