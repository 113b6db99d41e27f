/*
 * Builds, in code, a popup showing one schedule row per weekday, Monday through Sunday.
 * InitializeComponent stacks a title bar, separators, a scrolling column of day rows and an OK
 * button inside a rounded frame, then makes that the page content. CreateDayRow builds each row
 * and passes its gauge and two scales back through out parameters into the per-day fields. Text
 * and styles come from Translate and FindStyle, so the named styles must exist in the application
 * resources before the popup is built.
 */
using ElraLor.Common.Effects;
using ElraLor.Common.Utils;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Syncfusion.SfGauge.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    public partial class DialogScheduleWeeklyView
                : Controls.CustomPopupPage
    {
        private static readonly Color SeparatorColor = Color.FromRgb(236, 236, 236);
        private static readonly Color HourLabelColor = Color.FromRgb(91, 111, 129);

        /// <summary>
        /// Filled only by the out parameters of CreateDayRow during InitializeComponent, one gauge
        /// and two scales per day.
        /// </summary>
        private SfLinearGauge daySummaryMon, daySummaryTue, daySummaryWed, daySummaryThu, daySummaryFri, daySummarySat, daySummarySun;
        private LinearScale daySummaryHourScaleMon, daySummaryHourScaleTue, daySummaryHourScaleWed, daySummaryHourScaleThu, daySummaryHourScaleFri, daySummaryHourScaleSat, daySummaryHourScaleSun;
        private LinearScale daySummaryOverallScaleMon, daySummaryOverallScaleTue, daySummaryOverallScaleWed, daySummaryOverallScaleThu, daySummaryOverallScaleFri, daySummaryOverallScaleSat, daySummaryOverallScaleSun;

        /// <summary>
        /// Sets close-on-background-tap and the scale animation, then builds the view tree from the
        /// inside out. The OK label's tap runs the CloseCommand of the page's binding context.
        /// </summary>
        private void InitializeComponent() {
            CloseWhenBackgroundIsClicked = true;
            Animation = new ScaleAnimation
            {
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 1.2,
                ScaleOut = 0.8,
                DurationIn = 500,
                DurationOut = 300,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = true
            };

            var title = new Label
            {
                Text = Translate("DailyPlan"),
                VerticalTextAlignment = TextAlignment.Center,
                Style = FindStyle("errorPopupTitleLabel"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                AutomationId = "lblTitle"
            };
            var titleBar = new StackLayout
            {
                HeightRequest = 56d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            titleBar.Children.Add(title);

            var topSeparator = new BoxView
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SeparatorColor,
                HeightRequest = 3d
            };

            var days = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5d,
                BackgroundColor = SeparatorColor
            };
            days.Children.Add(CreateDayRow("Monday", "PeriodPointersMon", "Mon", out daySummaryMon, out daySummaryHourScaleMon, out daySummaryOverallScaleMon));
            days.Children.Add(CreateDayRow("Tuesday", "PeriodPointersTue", "Tue", out daySummaryTue, out daySummaryHourScaleTue, out daySummaryOverallScaleTue));
            days.Children.Add(CreateDayRow("Wednesday", "PeriodPointersWed", "Wed", out daySummaryWed, out daySummaryHourScaleWed, out daySummaryOverallScaleWed));
            days.Children.Add(CreateDayRow("Thursday", "PeriodPointersThurs", "Thu", out daySummaryThu, out daySummaryHourScaleThu, out daySummaryOverallScaleThu));
            days.Children.Add(CreateDayRow("Friday", "PeriodPointersFri", "Fri", out daySummaryFri, out daySummaryHourScaleFri, out daySummaryOverallScaleFri));
            days.Children.Add(CreateDayRow("Saturday", "PeriodPointersSat", "Sat", out daySummarySat, out daySummaryHourScaleSat, out daySummaryOverallScaleSat));
            days.Children.Add(CreateDayRow("Sunday", "PeriodPointersSun", "Sun", out daySummarySun, out daySummaryHourScaleSun, out daySummaryOverallScaleSun));

            var scroll = new ScrollView
            {
                AutomationId = "scrollScheduleWeekly",
                Padding = new Thickness(0d, 0d, 0d, 0d),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = days
            };
            Grid.SetRow(scroll, 1);

            var bottomSeparator = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SeparatorColor,
                HeightRequest = 3d
            };

            var okTap = new TapGestureRecognizer();
            okTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseCommand");
            var okLabel = new Label
            {
                Text = Translate("OKUppercase"),
                Style = FindStyle("popupButtonLabel"),
                AutomationId = "btnOK"
            };
            okLabel.GestureRecognizers.Add(okTap);

            var buttonBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                InputTransparent = false
            };
            buttonBar.Children.Add(okLabel);

            var body = new StackLayout
            {
                Spacing = 0d,
                Padding = new Thickness(0d, 0d, 0d, 0d)
            };
            body.Children.Add(titleBar);
            body.Children.Add(topSeparator);
            body.Children.Add(scroll);
            body.Children.Add(bottomSeparator);
            body.Children.Add(buttonBar);

            var frame = new Frame
            {
                Margin = new Thickness(15d, 80d, 15d, 80d),
                BackgroundColor = Color.White,
                CornerRadius = 7f,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0d),
                Content = body
            };

            var root = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            root.Effects.Add(new SafeAreaPaddingBottomEffect());
            root.Children.Add(frame);

            Content = root;
        }

        private StackLayout CreateDayRow(string dayKey, string pointersPath, string nameSuffix, out SfLinearGauge daySummary, out LinearScale hourScale, out LinearScale overallScale)
        {
            var dayLabel = new Label
            {
                Margin = new Thickness(18d, 0d, 10d, 0d),
                Style = FindStyle("lightColorLabel"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Text = Translate(dayKey),
                FontSize = 13d
            };

            // The negative top margin pulls the gauge 10 units up toward the day label.
            daySummary = new SfLinearGauge
            {
                StyleId = "daySummary" + nameSuffix,
                Margin = new Thickness(0d, -10d, 0d, 0d),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 50d,
                BackgroundColor = Color.Transparent
            };

            // With range 0 to 24 and interval 1 this shows 25 hour labels, 0 through 24, and no
            // ticks.
            hourScale = new LinearScale
            {
                StyleId = "daySummaryHourScale" + nameSuffix,
                ScaleBarColor = Color.Transparent,
                LabelColor = HourLabelColor,
                LabelFontSize = 7d,
                MinimumValue = 0d,
                MaximumValue = 24d,
                Interval = 1d,
                MinorTicksPerInterval = 0,
                ShowTicks = false,
                ShowLabels = true,
                LabelOffset = HourLabelOffset()
            };
            daySummary.Scales.Add(hourScale);

            // Both scales share one gauge. So a pointer at 90 on this 0–1440 scale sits at the
            // fraction 90/1440 = 0.0625, level with 1.5 on the hour scale.
            overallScale = new LinearScale
            {
                StyleId = "daySummaryOverallScale" + nameSuffix,
                CornerRadiusType = CornerRadiusType.Both,
                ScaleBarColor = Color.Transparent,
                MinimumValue = 0d,
                MaximumValue = 1440d,
                ShowTicks = false,
                ShowLabels = false
            };
            // The pointers come from the binding context property named by pointersPath, so each
            // day's markers follow that day's property.
            overallScale.SetBinding(LinearScale.PointersProperty, new Binding(pointersPath, BindingMode.TwoWay));
            daySummary.Scales.Add(overallScale);

            var row = new StackLayout
            {
                Padding = new Thickness(0d, 10d, 0d, 0d),
                BackgroundColor = Color.White,
                Spacing = 0d,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            row.Children.Add(dayLabel);
            row.Children.Add(daySummary);
            return row;
        }

        /// <summary>
        /// Shifts the hour labels by a different amount on iOS and Android; other platforms keep no
        /// offset.
        /// </summary>
        private static double HourLabelOffset()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return -15d;
                case Device.Android:
                    return -25d;
                default:
                    return 0d;
            }
        }

        private static string Translate(string key)
        {
            // Calls the markup extension directly, outside XAML, with no service provider.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static Style FindStyle(string key)
        {
            return (Style)Application.Current.Resources[key];
        }
    }
}
