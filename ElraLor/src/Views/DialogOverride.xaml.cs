/*
 * Popup page whose layout comes entirely from its XAML, compiled at build time.
 */
using ElraLor.Controls;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogOverride : CustomPopupPage
    {
        public DialogOverride()
        {
            // Builds the XAML-declared elements; without it the popup shows nothing.
            InitializeComponent();
        }
    }
}
