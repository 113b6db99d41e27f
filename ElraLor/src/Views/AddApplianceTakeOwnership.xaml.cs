/*
 * Xamarin.Forms page whose constructor only loads its XAML-compiled layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddApplianceTakeOwnership : ContentPage
    {
        public AddApplianceTakeOwnership()
        {
            // Named XAML elements stay null until this call creates them.
            InitializeComponent();
        }
    }
}
