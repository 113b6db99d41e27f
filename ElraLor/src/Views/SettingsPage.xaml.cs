/*
 * Code-behind for a GradientContentPage subclass whose layout comes from XAML compiled at build
 * time.
 */
using ElraLor.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : GradientContentPage
    {
        public SettingsPage()
        {
            // Builds the XAML-declared elements, so it must run before the page is used.
            InitializeComponent();
        }
    }
}
