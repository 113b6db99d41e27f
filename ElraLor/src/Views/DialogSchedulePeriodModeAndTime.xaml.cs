/*
 * Code-behind for a XAML popup page that adds no behaviour of its own; its layout and bindings all
 * come from the markup loaded in the constructor.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Converters;
using ElraLor.Common.Effects;
using ElraLor.Common.Utils;
using ElraLor.Controls;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSchedulePeriodModeAndTime : CustomPopupPage
    {
        public DialogSchedulePeriodModeAndTime()
        {
            // Builds the page's element tree from the compiled XAML; any named elements stay null
            // until this call has run.
            InitializeComponent();
        }
    }
}
