/*
 * Code-behind for a page where the user picks a zone temperature from a carousel. The constructor
 * fills the carousel with one label per whole degree from 7 to 30 and sets platform-specific
 * spacing. When the selection changes, the selected position is passed to the view model's
 * TemperatureChangedCommand, so the view model receives an index rather than a degree value.
 */
using System.Collections.ObjectModel;
using ElraLor.Common.Utils;
using ElraLor.Controls;
using ElraLor.ViewModels;
using Syncfusion.SfCarousel.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetZoneTemperaturePage : GradientContentPage
    {
        public SetZoneTemperaturePage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            try
            {
                var items = new ObservableCollection<SfCarouselItem>();

                // The inclusive bounds give 24 items, and the item at index i shows 7 + i, so
                // index 0 is 7 and index 23 is 30.
                for (
                    var t = 7;
                    t <= 30;
                    t++)
                {
                    items.Add(
                        new SfCarouselItem
                        {
                            ItemContent = new StaticLabel
                            {
                                Text = t.ToString(),
                                TextColor = Color.White,
                                StaticSize = 80,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center
                            }
                        });
                }

                carousel.ItemsSource = items;

                // Offsets are set only for Android and iOS, so other platforms keep the carousel's
                // default layout.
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
            catch (System.Exception ex)
            {
                // Any failure while building or configuring the carousel is logged and swallowed,
                // so the page still opens, possibly with an empty carousel.
                Logger.LogException(ex, nameof(SetZoneTemperaturePage), typeof(SetZoneTemperaturePage).ToString(), "");
            }
        }

        /// <summary>
        /// Does nothing if the binding context is not a SetZoneTemperaturePageViewModel or its
        /// command is null.
        /// </summary>
        private void Carousel_SelectionChanged(object sender, Syncfusion.SfCarousel.XForms.SelectionChangedEventArgs e)
        {
            // This is the raw carousel position, so selecting the label 21 yields 14.
            var index = e.SelectedIndex;
            if (BindingContext is SetZoneTemperaturePageViewModel vm)
            {
                vm.TemperatureChangedCommand?.Execute(index);
            }
        }

        /// <summary>
        /// This override only calls the base behaviour.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
