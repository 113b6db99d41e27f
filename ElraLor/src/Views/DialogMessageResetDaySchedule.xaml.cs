/*
 * Code-behind for a XAML view compiled ahead of time, whose constructor only builds the content
 * declared in markup.
 */
using Rg.Plugins.Popup.Animations;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogMessageResetDaySchedule
    {
        #region Constructors

        /// <summary>
        /// The constructor
        /// </summary>
        public DialogMessageResetDaySchedule()
        {
            // Builds the elements declared in the matching XAML; without this call the view has no
            // content.
            InitializeComponent();
        }

        #endregion
    }
}
