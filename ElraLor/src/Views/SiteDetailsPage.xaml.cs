/*
 * Code-behind for a Xamarin.Forms content page whose layout is defined in XAML that is compiled at
 * build time.
 */
using System.ComponentModel.DataAnnotations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteDetailsPage : ContentPage
    {
        public SiteDetailsPage()
        {
            // Loads the page's XAML layout; controls named in that XAML stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
