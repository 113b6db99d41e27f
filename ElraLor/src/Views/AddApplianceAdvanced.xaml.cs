/*
 * Shows a page with two collapsible sections, proxy and static IP, which the view model opens and
 * closes. When the page appears it hands the view model two callbacks. Each callback animates its
 * section's height and fade, cross-fades a matching label, then flips the view model's visibility
 * flag. The back button runs the view model's back command.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElraLor.ViewModels;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddApplianceAdvanced : ContentPage
    {
        public AddApplianceAdvanced()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is AddApplianceAdvancedViewModel vm)
            {
                vm.BackCommand.Execute(null);
            }
            // Returning true consumes the back press, so the page leaves only if BackCommand
            // navigates.
            return true;
        }

        protected override void OnAppearing()
        {
            if (BindingContext is AddApplianceAdvancedViewModel vm)
            {
                // Registered on each appearance, and only when the binding context is an
                // AddApplianceAdvancedViewModel.
                vm.ProxyTitleTappedAction = new Action(ExecuteProxyTitleTappedAction);
                vm.StaticIPTitleTappedAction = new Action(ExecuteStaticIPTitleTappedAction);
            }
        }

        private void ExecuteProxyTitleTappedAction()
        {
            var VM = BindingContext as AddApplianceAdvancedViewModel;

            // The flag is read before the toggle at the end, so true means the section is open and
            // now collapses.
            if (VM.IsProxyVisible)
            {
                stkProxy
                .FadeTo(0, 1000, Easing.CubicOut);

                // Height shrinks from 260 to 0 over 1000 ms in 16 ms steps.
                var animation = new Animation(input => stkProxy.HeightRequest = input, 260, 0);
                animation.Commit(stkProxy, "invis", 16, 1000, Easing.CubicOut);

                lblProxy
                .FadeTo(1, 1000, Easing.CubicOut);
            }
            else
            {
                var animation = new Animation(input => stkProxy.HeightRequest = input, 0, 260);
                animation.Commit(stkProxy, "invis", 16, 1000, Easing.CubicOut);

                stkProxy
                .FadeTo(1, 1000, Easing.CubicOut);

                lblProxy
                .FadeTo(0, 1000, Easing.CubicOut);
            }

            // Flipped right after the animations start, so it records the state the section is
            // moving toward.
            VM.IsProxyVisible = !VM.IsProxyVisible;
        }

        private void ExecuteStaticIPTitleTappedAction()
        {
            var VM = BindingContext as AddApplianceAdvancedViewModel;

            if (VM.IsStaticIPVisible)
            {
                stkStaticIP
                .FadeTo(0, 1000, Easing.CubicOut);

                // The static IP stack uses a height of 340 instead of 260.
                var animation = new Animation(input => stkStaticIP.HeightRequest = input, 340, 0);
                animation.Commit(stkStaticIP, "invis", 16, 1000, Easing.CubicOut);

                lblStaticIP
                .FadeTo(1, 1000, Easing.CubicOut);
            }
            else
            {
                stkStaticIP
                .FadeTo(1, 1000, Easing.CubicOut);

                var animation = new Animation(input => stkStaticIP.HeightRequest = input, 0, 340);
                animation.Commit(stkStaticIP, "invis", 16, 1000, Easing.CubicOut);

                lblStaticIP
                .FadeTo(0, 1000, Easing.CubicOut);
            }

            VM.IsStaticIPVisible = !VM.IsStaticIPVisible;
        }
    }
}
