using ElraLor.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : BottomTabbedPage
    {
        public MainPage()
        {
            InitializeComponent();

            // Each tab draws its own header, so the platform navigation bar is hidden.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
