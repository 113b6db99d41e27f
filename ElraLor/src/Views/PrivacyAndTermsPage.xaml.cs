/*
 * Builds a content page from its compiled XAML layout, then hides the bar a NavigationPage would
 * show above it.
 */
using ElraLor.Common.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyAndTermsPage : ContentPage
    {
        public PrivacyAndTermsPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
