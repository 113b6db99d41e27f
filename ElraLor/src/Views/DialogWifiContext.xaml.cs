/*
 * Code-behind for a popup page whose XAML is compiled at build time.
 */
using ElraLor.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogWifiContext : CustomPopupPage
    {
        public DialogWifiContext()
        {
            // Creates the controls declared in the XAML; the page is empty without it.
            InitializeComponent();
        }
    }
}
