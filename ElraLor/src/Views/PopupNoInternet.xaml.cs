/*
 * A modal popup that the user can leave only once the device has internet access. Tapping retry
 * shows a busy spinner and waits two seconds. It then checks Connectivity and pops itself off the
 * modal stack if access is present. Otherwise, or if an exception occurs, it restores the retry
 * button.
 */
using System;
using ElraLor.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElraLor.Common.Utils;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupNoInternet : CustomPopupPage
    {
        public PopupNoInternet()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so back navigation cannot close the
            // popup.
            return true;
        }

        async void BtnTryAgain_Tapped(object sender, EventArgs e)
        {
            try
            {
                UpdateDisplay(true);
                await System.Threading.Tasks.Task.Delay(2000);
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await Navigation.PopModalAsync();
                }
                else
                {
                    UpdateDisplay(false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(BtnTryAgain_Tapped),
                    typeof(PopupNoInternet).ToString());
                UpdateDisplay(false);
            }
        }

        /// <summary>
        /// When true, the spinner is shown and running and the retry button is hidden; false
        /// reverses both.
        /// </summary>
        void UpdateDisplay(bool isRetrying)
        {
            this.actBusy.IsVisible = isRetrying;
            this.actBusy.IsRunning = isRetrying;
            this.btnTryAgain.IsVisible = !isRetrying;
        }
    }
}
