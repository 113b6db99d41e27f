/*
 * Code-behind for a XAML-defined view whose markup is compiled at build time.
 */
using ElraLor.ViewModels;
using Prism.Navigation;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogNotificationOptions
    {
        public DialogNotificationOptions()
        {
            // Builds the XAML-defined elements; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
