/*
 * A Xamarin.Forms page that loads its XAML and swallows the hardware back button.
 */
using Xamarin.Forms;

namespace ElraLor.Views
{
    public partial class AddEditApplianceBLE : ContentPage
    {
        public AddEditApplianceBLE()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the back button does not pop this
            // page.
            return true;
        }
    }
}
