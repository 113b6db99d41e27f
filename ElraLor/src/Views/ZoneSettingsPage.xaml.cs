/*
 * A Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZoneSettingsPage : ContentPage
    {
        public ZoneSettingsPage()
        {
            // Loads the XAML-declared controls into this page.
            InitializeComponent();
        }
    }
}
