/*
 * Builds a Xamarin.Forms page from its compiled XAML and shows it without a navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectSchedule : ContentPage
    {
        public SelectSchedule()
        {
            InitializeComponent();

            // The bar setting only matters when this page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
