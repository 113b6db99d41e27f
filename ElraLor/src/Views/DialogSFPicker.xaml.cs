/*
 * DialogSFPicker popup page whose content and bindings all come from its compiled XAML.
 */
using ElraLor.Controls;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSFPicker : CustomPopupPage
    {
        public DialogSFPicker()
        {
            InitializeComponent();
        }
    }
}
