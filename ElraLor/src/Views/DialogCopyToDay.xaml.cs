/*
 * Builds, in code, a popup for choosing which weekdays a daily plan is copied to. Each of the
 * seven columns stacks a highlight button, a day label and a transparent tappable frame; the
 * highlight's visibility and the label's color are bound to the context's Days property, with the
 * column index string as converter parameter.
 */
using System.Globalization;
using ElraLor.Common.Converters;
using ElraLor.Common.Effects;
using ElraLor.Common.Utils;
using ElraLor.Controls;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
	public partial class DialogCopyToDay : CustomPopupPage
	{
		public DialogCopyToDay()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Day index 0 is Monday and 6 is Sunday.
		/// </summary>
		private void InitializeComponent()
		{
			var negateBooleanConverter = new NegateBooleanConverter();
			var listContainsToVisibilityConverter = new ListContainsToVisibilityConverter();
			var listContainsToTextColorConverter = new ListContainsToTextColorConverter();
			Resources = new ResourceDictionary
			{
				{ "NegateBooleanConverter", negateBooleanConverter },
				{ "ListContainsToVisibilityConverter", listContainsToVisibilityConverter },
				{ "ListContainsToTextColorConverter", listContainsToTextColorConverter }
			};

			Animation = new ScaleAnimation
			{
				PositionIn = MoveAnimationOptions.Center,
				PositionOut = MoveAnimationOptions.Center,
				ScaleIn = 1.2,
				ScaleOut = 0.8,
				DurationIn = 400,
				DurationOut = 300,
				EasingIn = Easing.SinOut,
				EasingOut = Easing.SinIn,
				HasBackgroundAnimation = true
			};

			var rootGrid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(331) });

			var backgroundFrame = new Frame
			{
				Style = (Style)FindStaticResource("transparentFrame"),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			backgroundFrame.GestureRecognizers.Add(CreateTapGestureRecognizer("CancelCommand"));
			rootGrid.Children.Add(backgroundFrame);

			var popupContainerGrid = new Grid
			{
				HeightRequest = 331,
				Padding = new Thickness(0, 0, 0, 20),
				RowSpacing = 0
			};
			Grid.SetRow(popupContainerGrid, 1);
			popupContainerGrid.Effects.Add(new SafeAreaPaddingBottomEffect());

			var popupFrame = new Frame
			{
				BackgroundColor = Color.White,
				CornerRadius = 7,
				HasShadow = false,
				HeightRequest = 321,
				WidthRequest = 331,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(0)
			};

			var popupPanelStackLayout = new StackLayout
			{
				Padding = new Thickness(0),
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var headerStackLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(15, 31, 15, 0)
			};

			var titleStackLayout = new StackLayout
			{
				Spacing = 31,
				Padding = new Thickness(0)
			};

			var lblTitle = new Label
			{
				Text = TranslateText("CopyDailyPlan"),
				HorizontalTextAlignment = TextAlignment.Center,
				Style = (Style)FindStaticResource("darkColorLabel"),
				AutomationId = "lblTitle"
			};
			titleStackLayout.Children.Add(lblTitle);

			var lblSubtitle = new Label
			{
				Text = TranslateText("ChooseWhichDaysYouWantToCopyTheScheduleTo"),
				HorizontalTextAlignment = TextAlignment.Center,
				Style = (Style)FindStaticResource("darkColorLabel"),
				AutomationId = "lblSubtitle"
			};
			titleStackLayout.Children.Add(lblSubtitle);

			headerStackLayout.Children.Add(titleStackLayout);
			popupPanelStackLayout.Children.Add(headerStackLayout);

			var daysGrid = new Grid
			{
				Padding = new Thickness(0),
				ColumnSpacing = 0,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			daysGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(38) });
			for (var day = 0; day < 7; day++)
			{
				daysGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(46) });
			}

			for (var day = 0; day < 7; day++)
			{
				var markDayButton = new RoundedButton
				{
					WidthRequest = 46,
					HeightRequest = 38,
					BackgroundColor = Color.FromHex("#E4385C"),
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center,
					InputTransparent = true
				};
				Grid.SetColumn(markDayButton, day);
				markDayButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Days", converter: listContainsToVisibilityConverter, converterParameter: day.ToString(CultureInfo.InvariantCulture)));
				daysGrid.Children.Add(markDayButton);
			}

			var dayTextKeys = new[] { "DayMonUppercase", "DayTueUppercase", "DayWedUppercase", "DayThuUppercase", "DayFriUppercase", "DaySatUppercase", "DaySunUppercase" };
			for (var day = 0; day < 7; day++)
			{
				var dayLabel = new Label
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center,
					Style = (Style)FindStaticResource("darkColorLabel"),
					Text = TranslateText(dayTextKeys[day]),
					FontSize = 13
				};
				Grid.SetColumn(dayLabel, day);
				dayLabel.SetBinding(Label.TextColorProperty, new Binding("Days", converter: listContainsToTextColorConverter, converterParameter: day.ToString(CultureInfo.InvariantCulture)));
				daysGrid.Children.Add(dayLabel);
			}

			var dayAutomationIds = new[] { "btnMon", "btnTue", "btnWed", "btnThurs", "btnFri", "btnSat", "btnSun" };
			for (var day = 0; day < 7; day++)
			{
				var dayFrame = new Frame
				{
					AutomationId = dayAutomationIds[day],
					Style = (Style)FindStaticResource("transparentFrame"),
					WidthRequest = 46,
					HeightRequest = 38,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center,
					Padding = new Thickness(0)
				};
				Grid.SetColumn(dayFrame, day);
				dayFrame.GestureRecognizers.Add(CreateTapGestureRecognizer("DaySelectedCommand", day.ToString(CultureInfo.InvariantCulture)));
				daysGrid.Children.Add(dayFrame);
			}

			popupPanelStackLayout.Children.Add(daysGrid);

			var boxViewBorderBetween = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#ECECEC"),
				HeightRequest = 3
			};
			popupPanelStackLayout.Children.Add(boxViewBorderBetween);

			var bottomSaveButtonGrid = new Grid
			{
				Padding = new Thickness(0),
				ColumnSpacing = 0,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				InputTransparent = false
			};
			bottomSaveButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			bottomSaveButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3) });
			bottomSaveButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var btnCancelText = new Label
			{
				Text = TranslateText("Cancel"),
				Style = (Style)FindStaticResource("popupButtonLabel"),
				AutomationId = "btnCancel"
			};
			Grid.SetColumn(btnCancelText, 0);
			btnCancelText.GestureRecognizers.Add(CreateTapGestureRecognizer("CancelCommand"));
			bottomSaveButtonGrid.Children.Add(btnCancelText);

			var buttonDivider = new BoxView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#ECECEC"),
				WidthRequest = 3
			};
			Grid.SetColumn(buttonDivider, 1);
			bottomSaveButtonGrid.Children.Add(buttonDivider);

			var copyPlanLabel = new Label
			{
				Text = TranslateText("CopyPlan"),
				Style = (Style)FindStaticResource("boldPurpleContextBottomButtonLabel"),
				AutomationId = "btnCopyPlan"
			};
			Grid.SetColumn(copyPlanLabel, 2);
			copyPlanLabel.GestureRecognizers.Add(CreateTapGestureRecognizer("CopyPlanCommand"));
			bottomSaveButtonGrid.Children.Add(copyPlanLabel);

			popupPanelStackLayout.Children.Add(bottomSaveButtonGrid);
			popupFrame.Content = popupPanelStackLayout;
			popupContainerGrid.Children.Add(popupFrame);
			rootGrid.Children.Add(popupContainerGrid);
			Content = rootGrid;
		}

		/// <summary>
		/// Looks in the page's own resources first, then falls back to the application dictionary;
		/// a key missing from both throws there.
		/// </summary>
		private object FindStaticResource(string key)
		{
			// Resources holds only the three converters, so styles such as "darkColorLabel" come
			// from the application dictionary.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}

		private static string TranslateText(string key)
		{
			// The extension is called directly with no service provider, outside XAML parsing.
			return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
		}

		/// <summary>
		/// The command is bound by path, so it resolves against the page's BindingContext.
		/// </summary>
		private static TapGestureRecognizer CreateTapGestureRecognizer(string commandPath, object commandParameter = null)
		{
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath));
			// For day frames this is the index string, e.g. "3" for Thursday; Cancel and Copy Plan
			// pass null.
			tapGestureRecognizer.CommandParameter = commandParameter;
			return tapGestureRecognizer;
		}
	}
}
