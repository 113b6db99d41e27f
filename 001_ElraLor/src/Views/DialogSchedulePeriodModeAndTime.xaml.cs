using ElraLor.Controls;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSchedulePeriodModeAndTime : CustomPopupPage
    {
        /// <summary>
        /// Holds no logic; mode, time, confirm and cancel all go through commands bound on the
        /// binding context.
        /// </summary>
        public DialogSchedulePeriodModeAndTime()
        {
            // Builds the XAML-defined layout; elements and bindings exist only after this call.
            InitializeComponent();
        }
    }
}
