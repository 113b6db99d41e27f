/*
 * Page that loads its XAML layout, hides the navigation bar, and asks a platform service to show
 * the status bar each time it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElraLor.Common.DependancyService;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginSignup : ContentPage
    {
        public LoginSignup()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, so the status bar is shown again when navigation returns
            // to this page.
            DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();

            base.OnAppearing();
        }
    }
}
