/*
 * Shows a popup carousel of info cards passed in by navigation: OnNavigatingTo copies the list,
 * preloads the first card's image and binds the carousel, OnNavigatedTo enables it, and each
 * selection is passed to the view model as an index.
 */
using ElraLor.Model;
using FFImageLoading;
using Prism.Navigation;
using ElraLor.Common.Utils;
using ElraLor.Controls;
using ElraLor.ViewModels;
using Syncfusion.SfCarousel.XForms;
using System;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoCardPage : CustomPopupPage, INavigationAware
    {
        /// <summary>
        /// A copy of the navigation list, so adding or removing items in the caller's list doesn't
        /// change the carousel.
        /// </summary>
        List<InfoCard> InfoCards;

        public InfoCardPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the back button, so it can't dismiss the popup.
            return true;
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
            this.carousel.IsEnabled = true;
        }

        public virtual void OnNavigatingFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
            // Without a "cardsList" parameter nothing is bound.
            if (parameters.ContainsKey("cardsList"))
            {
                var cardsList = parameters.GetValue<List<InfoCard>>("cardsList");
                InfoCards = new List<InfoCard>(cardsList);

                try
                {
                    if (InfoCards.Count > 0)
                    {
                        // Only the first card is preloaded; null-conditionals skip this if either
                        // result is null, and exceptions are just logged.
                        ImageService.Instance?.LoadCompiledResource(InfoCards[0].ImageSource)?.Preload();
                    }
                }
                catch (Exception e)
                {
                        Logger.LogException(e, "Error preloading images", typeof(InfoCardPage).ToString(), "");
                }

                carousel.ItemsSource = InfoCards;
                carousel.ItemHeight = 470;
                carousel.ItemWidth = 300;
            }
        }

        void Carousel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int position = e.SelectedIndex;

            // Nothing runs unless the context is this view model type with a command set.
            if (BindingContext is InfoCardPageViewModel viewModel)
            {
                viewModel.PositionSelectedCommand?.Execute(position);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
