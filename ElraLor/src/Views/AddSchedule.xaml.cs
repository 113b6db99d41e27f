/*
 * Builds a content page from its compiled XAML markup and hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSchedule : ContentPage
    {
        public AddSchedule()
        {
            InitializeComponent();

            // This setting only matters when the page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
