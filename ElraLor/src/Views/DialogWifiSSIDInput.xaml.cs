/*
 * Popup page based on CustomPopupPage whose layout comes from its XAML, compiled at build time.
 */
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogWifiSSIDInput: Controls.CustomPopupPage
    {
        #region constructor

        public DialogWifiSSIDInput()
        {
            // Without this call the XAML content is never built.
            InitializeComponent();
        }

        #endregion
    }
}
