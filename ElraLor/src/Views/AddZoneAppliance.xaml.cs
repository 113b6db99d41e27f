/*
 * Code-behind whose constructor only loads the view's XAML-compiled markup.
 */
using Xamarin.Forms.Xaml;


namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddZoneAppliance
    {
        public AddZoneAppliance()
        {
            InitializeComponent();
        }
    }
}
