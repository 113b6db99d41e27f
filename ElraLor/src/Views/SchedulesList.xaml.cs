/*
 * Page code-behind that builds its compiled XAML layout, then hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SchedulesList : ContentPage
    {
        public SchedulesList ()
        {
            InitializeComponent();

            // This only has an effect when the page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
