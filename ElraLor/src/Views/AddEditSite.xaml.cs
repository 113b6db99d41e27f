/*
 * Code-behind for a XAML page that builds its compiled layout and hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditSite : ContentPage
    {
        public AddEditSite()
        {
            InitializeComponent();
            // This takes effect only when the page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
