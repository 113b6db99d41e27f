/*
 * Xamarin.Forms page whose layout comes from its compiled XAML, with no code-behind logic.
 */
using ElraLor.Common;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteSettingsPage : ContentPage
    {
        public SiteSettingsPage()
        {
            // Builds the XAML-declared controls; named control fields stay null until this runs.
            InitializeComponent();
        }
    }
}
