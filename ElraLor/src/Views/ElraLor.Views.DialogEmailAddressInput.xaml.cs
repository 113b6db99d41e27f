/*
 * Code-behind for a popup page whose layout is declared in XAML compiled at build time.
 */
namespace ElraLor.Views
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DialogEmailAddressInput : global::ElraLor.Controls.CustomPopupPage {
        public DialogEmailAddressInput() {
            // Builds the controls declared in the XAML; without this call the popup shows nothing.
            this.InitializeComponent();
        }
    }
}
