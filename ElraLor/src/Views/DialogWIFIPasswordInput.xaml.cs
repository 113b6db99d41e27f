/*
 * Backs a XAML-defined CustomPopupPage whose markup is compiled at build time and loaded by the
 * constructor.
 */
using ElraLor.Controls;
using Prism.Navigation;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogWifiPasswordInput : CustomPopupPage
    {
        public DialogWifiPasswordInput()
        {
            // Builds the controls declared in the XAML, so named elements are null until this
            // runs.
            InitializeComponent();
        }
    }
}
