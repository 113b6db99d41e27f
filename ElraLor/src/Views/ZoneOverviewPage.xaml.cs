/*
 * Builds a zone page whose carousel offers the values 7 to 30 and whose toggle sets a child lock,
 * and passes both choices to the page's view model as commands. The constructor fills the carousel
 * and tunes it per platform. OnAppearing seeds the toggle from the zone's stored lock state and
 * then subscribes to it. OnDisappearing unsubscribes, so Lock_Toggled runs only while the page is
 * shown.
 */
namespace ElraLor.Views
{
    using System;
    using System.Collections.ObjectModel;
    using ElraLor.Common.Utils;
    using ElraLor.Controls;
    using ElraLor.ViewModels;
    using Syncfusion.SfCarousel.XForms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZoneOverviewPage : GradientContentPage
    {
        public ZoneOverviewPage()
        {
            this.InitializeComponent();
            this.lstAppliances.ItemTemplate = new DataTemplate(new ApplianceItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate);

            NavigationPage.SetHasNavigationBar(this, false);

            try
            {
                ObservableCollection<SfCarouselItem> items = new ObservableCollection<SfCarouselItem>();
                // Creates 24 items, so carousel index 0 shows "7" and index 23 shows "30".
                for (int i = 7; i <= 30; i++)
                {
                    items.Add(
                        new SfCarouselItem()
                        {
                            ItemContent = new StaticLabel()
                            {
                                Text = i.ToString(),
                                TextColor = Color.White,
                                StaticSize = 80,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                            },
                        });
                }

                carousel.ItemsSource = items;

                // Platforms other than Android and iOS keep the carousel's default offsets.
                if (Device.RuntimePlatform == Device.Android)
                {
                    carousel.SelectedItemOffset = 0;
                    carousel.ScaleOffset = 0.4f;
                    carousel.Offset = 150;
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    carousel.SelectedItemOffset = 100;
                    carousel.ScaleOffset = 1.0f;
                    carousel.Offset = 100;
                }
            }
            catch (Exception exception)
            {
                // Setup errors are logged and the page is still created, possibly with an empty or
                // default-styled carousel.
                Logger.LogException(exception, nameof(ZoneOverviewPage), typeof(ZoneOverviewPage).ToString(), string.Empty);
            }
        }

        private void Carousel_SelectionChanged(object sender, Syncfusion.SfCarousel.XForms.SelectionChangedEventArgs e)
        {
            // The index, not the shown number, goes to the command: picking "20" sends 13.
            int index = e.SelectedIndex;

            if (this.BindingContext is ZoneOverviewPageViewModel vm)
            {
                vm.TemperatureChangedCommand?.Execute(index);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (this.BindingContext is ZoneOverviewPageViewModel vm)
            {
                // The toggle is set before the handler is attached, so this first assignment does
                // not run ToggleLockCommand; a null zone or setting shows as unlocked.
                this.toggle_Lock.IsToggled = vm.SelectedZone?.DirectZoneSetting?.IsApplianceChildLocked == true;
                this.toggle_Lock.Toggled += this.Lock_Toggled;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.toggle_Lock.Toggled -= this.Lock_Toggled;
        }

        private void Lock_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                bool isChecked = e.Value;
                if (this.BindingContext is ZoneOverviewPageViewModel vm)
                {
                    // Comparing with a nullable bool means a missing setting always counts as a
                    // change, while a value equal to the stored state sends no command.
                    if (isChecked != vm.SelectedZone?.DirectZoneSetting?.IsApplianceChildLocked)
                        vm.ToggleLockCommand?.Execute(isChecked);
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, nameof(Lock_Toggled), typeof(ZoneOverviewPage).ToString(), string.Empty);
            }
        }
    }
}
