/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveAppliancesPage
    {
        public MoveAppliancesPage()
        {
            // Builds the controls declared in the XAML, so it must run before anything uses them.
            InitializeComponent();
        }
    }
}
