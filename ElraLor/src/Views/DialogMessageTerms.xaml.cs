/*
 * Code-behind for a popup page built on CustomPopupPage, adding no behavior beyond loading its
 * compiled XAML markup.
 */
using ElraLor.Common.Utils;
using ElraLor.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;


namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogMessageTerms : CustomPopupPage
    {
        #region Constructor

        public DialogMessageTerms()
        {
            // Builds the controls declared in the paired XAML, which are unavailable before this
            // call.
            InitializeComponent();
        }
        #endregion
    }
}
