/*
 * Page with collapsible proxy and static-IP sections, driven by its view model. When the page
 * appears, it subscribes to connectivity changes and gives the view model two callbacks. When the
 * view model invokes one, the page animates that section's height and opacity, cross-fades the
 * paired label, then flips the view model's visibility flag. The hardware back button goes to the
 * view model's BackCommand.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElraLor.ViewModels;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditApplianceNetwork : ContentPage
    {
        public EditApplianceNetwork()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // With any other binding context the press is still swallowed, and nothing happens.
            if (BindingContext is EditApplianceNetworkViewModel viewModel)
            {
                viewModel.BackCommand.Execute(null);
            }

            // Returning true stops the platform's own back navigation, so only BackCommand decides
            // what happens.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Connectivity.ConnectivityChanged += Current_ConnectivityChanged;

            if (BindingContext is EditApplianceNetworkViewModel viewModel)
            {
                // These are set again on every appearance, so the view model always calls back
                // into the page that appeared most recently.
                viewModel.ProxyTitleTappedAction = ExecuteProxyTitleTappedAction;
                viewModel.StaticIPTitleTappedAction = ExecuteStaticIPTitleTappedAction;
            }
        }

        void ExecuteProxyTitleTappedAction()
        {
            var viewModel = BindingContext as EditApplianceNetworkViewModel;
            // The flag holds the state before this tap, so true means collapse. Height eases from
            // 260 to 0 over 1000 ms in 16 ms steps while the stack fades out and the label fades
            // in.
            if (viewModel.IsProxyVisible)
            {
                stkProxy.FadeTo(0, 1000, Easing.CubicOut);
                stkProxy.Animate("invis", (input) => stkProxy.HeightRequest = input, 260, 0, 16, 1000, Easing.CubicOut);
                lblProxy.FadeTo(1, 1000, Easing.CubicOut);
            }
            else
            {
                stkProxy.Animate("invis", (input) => stkProxy.HeightRequest = input, 0, 260, 16, 1000, Easing.CubicOut);
                stkProxy.FadeTo(1, 1000, Easing.CubicOut);
                lblProxy.FadeTo(0, 1000, Easing.CubicOut);
            }
            // Toggled once the animations have started, so the next tap runs the opposite branch.
            viewModel.IsProxyVisible = !viewModel.IsProxyVisible;
        }

        void ExecuteStaticIPTitleTappedAction()
        {
            var viewModel = BindingContext as EditApplianceNetworkViewModel;
            // Same toggle as the proxy section, but with a full height of 340.
            if (viewModel.IsStaticIPVisible)
            {
                stkStaticIP.FadeTo(0, 1000, Easing.CubicOut);
                stkStaticIP.Animate("invis", (input) => stkStaticIP.HeightRequest = input, 340, 0, 16, 1000, Easing.CubicOut);
                lblStaticIP.FadeTo(1, 1000, Easing.CubicOut);
            }
            else
            {
                stkStaticIP.FadeTo(1, 1000, Easing.CubicOut);
                stkStaticIP.Animate("invis", (input) => stkStaticIP.HeightRequest = input, 0, 340, 16, 1000, Easing.CubicOut);
                lblStaticIP.FadeTo(0, 1000, Easing.CubicOut);
            }
            viewModel.IsStaticIPVisible = !viewModel.IsStaticIPVisible;
        }
    }
}
