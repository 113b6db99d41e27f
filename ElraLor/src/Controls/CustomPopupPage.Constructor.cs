/*
 * Partial PopupPage subclass; this declaration holds only an empty constructor.
 */
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;

namespace ElraLor.Controls
{
    public partial class CustomPopupPage : PopupPage
    {
        public CustomPopupPage()
        {
        }
    }
}
