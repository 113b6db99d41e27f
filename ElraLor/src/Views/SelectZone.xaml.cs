/*
 * Xamarin.Forms page that loads its compiled XAML and hides the navigation bar when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectZone : ContentPage
    {
        public SelectZone()
        {
            InitializeComponent();
            // Only takes effect while this page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
