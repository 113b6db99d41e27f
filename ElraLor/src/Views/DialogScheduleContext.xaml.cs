/*
 * Partial Xamarin.Forms view whose XAML is compiled at build time.
 */
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogScheduleContext
    {
        public DialogScheduleContext()
        {
            // Builds the XAML-declared elements before any of them are used.
            InitializeComponent();
        }
    }
}
