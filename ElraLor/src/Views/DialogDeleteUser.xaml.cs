/*
 * Popup dialog that inherits CustomPopupPage's tinted overlay while appearing and cleared overlay
 * while disappearing.
 */
using ElraLor.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogDeleteUser: CustomPopupPage
    {
        public DialogDeleteUser()
        {
            // Loads the XAML layout; if its root is a Grid, that Grid receives the overlay tint.
            InitializeComponent();
        }
    }
}
