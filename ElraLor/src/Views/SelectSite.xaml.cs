using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectSite : ContentPage
    {
        public SelectSite()
        {
            InitializeComponent();

            // The page draws its own header, so the platform navigation bar is hidden.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
