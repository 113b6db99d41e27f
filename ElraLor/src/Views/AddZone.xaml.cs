/*
 * Code-behind for a zone-editing page that hides the navigation bar and builds one tappable image
 * per entry in the zone icon list. Each image's opacity and its tap command are bound by path to
 * the page's binding context, so the view model decides which icon is shown as selected. The
 * hardware back button is routed to the view model's close command.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Converters;
using ElraLor.Common.Utils;
using ElraLor.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddZone : ContentPage
	{
		public AddZone()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			SetupIconAndColorLists();
		}

		private void SetupIconAndColorLists()
		{
			try
			{
				foreach (var iconImage in Constants.ZoneIconList)
				{
					Grid iconGrid = new Grid
					{
						Padding = 0,
						ColumnSpacing = 0,
						RowSpacing = 0
					};

					var icon = new FFImageLoading.Forms.CachedImage { Source = iconImage, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
					// The converter gets this icon as its parameter, so each image's opacity can
					// differ depending on which icon ZoneDetails.Icon holds.
					icon.SetBinding(OpacityProperty, new Binding("ZoneDetails.Icon", converter: new ZoneIconOpacityConverter(), converterParameter: iconImage));
					iconGrid.Children.Add(icon);

					var tapGestureRecognizer = new TapGestureRecognizer();
					tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "IconSelectedCommand");
					// The parameter is fixed per grid, telling the shared command which icon was
					// tapped.
					tapGestureRecognizer.CommandParameter = iconImage;
					iconGrid.GestureRecognizers.Add(tapGestureRecognizer);
					stkIcons.Children.Add(iconGrid);
				}
			}
			catch (Exception ex)
			{
				// The error is logged and swallowed, so the page still opens with whatever icons
				// were added before the failure.
				Logger.LogException(ex, nameof(SetupIconAndColorLists), typeof(AddZone).ToString(), "");
			}
		}

		protected override bool OnBackButtonPressed()
		{
			if(BindingContext is AddZoneViewModel viewModel)
			{
				viewModel.CloseCommand.Execute(null);
			}

			// Returning true always cancels default back navigation, so a page whose binding
			// context is not an AddZoneViewModel ignores the back button.
			return true;
		}
	}
}
