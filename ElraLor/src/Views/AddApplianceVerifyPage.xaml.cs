/*
 * Builds the add-appliance verification page in code rather than from markup. A header holds back
 * and help taps, and a QR card shows the scan state and the bound ApplianceId and Pin. Below it
 * sit three panels whose visibility follows ShowInstructions, CodeScanned and ManualEntry. Every
 * tap is a recognizer bound by path to a command on the BindingContext, so the view model drives
 * navigation and switches between modes.
 */
namespace ElraLor.Views {
    using ElraLor.Common.Behaviors;
    using ElraLor.Common.Converters;
    using ElraLor.Common.Effects;
    using ElraLor.Common.Utils;
    using ElraLor.Controls;
    using FFImageLoading.Forms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class AddApplianceVerifyPage : ContentPage {

        /// <summary>
        /// Assigned once in InitializeComponent to the controls it builds.
        /// </summary>
        private StackLayout mainLayout;
        private Grid grdHeader;
        private StaticLabel lblApplianceId, lblPin;
        private RoundedEntry txtScannedQRApplianceID, txtScannedPin, txtApplianceId, txtPin;

        /// <summary>
        /// The instructions, code-scanned and manual-entry panels all sit in bodyGrid row 1 and
        /// overlap, so only their visibility bindings keep them apart. The manual-entry tap passes
        /// applianceIdEntry as its CommandParameter, while the scan tap passes an empty string.
        /// </summary>
        private void InitializeComponent() {
            var negateBooleanConverter = new NegateBooleanConverter();
            var qrPinToStringConverter = new QRPinToStringConverter();
            var qrIdToStringConverter = new QRIDToStringConverter();
            var qrScannedToImageConverter = new QRScannedToImageConverter();

            var resources = new ResourceDictionary();
            resources.Add("NegateBooleanConverter", negateBooleanConverter);
            resources.Add("QRPinToStringConverter", qrPinToStringConverter);
            resources.Add("QRIDToStringConverter", qrIdToStringConverter);
            resources.Add("QRScannedToImageConverter", qrScannedToImageConverter);
            Resources = resources;

            var mainStack = new StackLayout();
            var headerGrid = new Grid();
            var applianceIdLabel = new StaticLabel();
            var pinLabel = new StaticLabel();
            var scannedApplianceIdEntry = new RoundedEntry();
            var scannedPinEntry = new RoundedEntry();
            var applianceIdEntry = new RoundedEntry();
            var pinEntry = new RoundedEntry();

            mainLayout = mainStack;
            grdHeader = headerGrid;
            lblApplianceId = applianceIdLabel;
            lblPin = pinLabel;
            txtScannedQRApplianceID = scannedApplianceIdEntry;
            txtScannedPin = scannedPinEntry;
            txtApplianceId = applianceIdEntry;
            txtPin = pinEntry;

            mainStack.Style = GetStyle("mainLayout");
            mainStack.Effects.Add(new SafeAreaPaddingEffect());

            var roundedCornerView = new RoundedCornerView();
            roundedCornerView.VerticalOptions = LayoutOptions.FillAndExpand;
            roundedCornerView.HorizontalOptions = LayoutOptions.FillAndExpand;
            roundedCornerView.Padding = new Thickness(0);
            roundedCornerView.SetValue(StackLayout.SpacingProperty, 0d);

            var contentStack = new StackLayout { Style = GetStyle("fullHeightNoSpacing") };
            contentStack.Effects.Add(new SafeAreaPaddingBottomEffect());

            // Header
            headerGrid.Padding = new Thickness(14, 0, 14, 0);
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });

            var backFrame = new Frame {
                AutomationId = "btnBack",
                Style = GetStyle("transparentFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Content = new CachedImage {
                    Source = ImageSource.FromFile("ic_back"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                }
            };
            backFrame.GestureRecognizers.Add(CreateTapCommand("BackCommand"));
            headerGrid.Children.Add(backFrame);

            var titleLabel = new Label {
                AutomationId = "lblTitle",
                Text = TranslateText("ApplianceID"),
                Style = GetStyle("darkColorPageTitle")
            };
            Grid.SetColumn(titleLabel, 1);
            headerGrid.Children.Add(titleLabel);

            var infocardsFrame = new Frame {
                AutomationId = "btnShowInfocards",
                Style = GetStyle("transparentFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Content = new CachedImage {
                    Source = ImageSource.FromFile("ic_small_help"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                }
            };
            Grid.SetColumn(infocardsFrame, 2);
            infocardsFrame.GestureRecognizers.Add(CreateTapCommand("ShowInfocardsCommand"));
            headerGrid.Children.Add(infocardsFrame);

            contentStack.Children.Add(headerGrid);

            // Body
            var bodyGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Star) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Star) });

            // QR code card
            var scannerGrid = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 25,
                AutomationId = "btnOpenScanner"
            };
            scannerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            scannerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            scannerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            scannerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var scanTap = CreateTapCommand("ScanBarcodeCommand");
            scanTap.CommandParameter = "";
            scannerGrid.GestureRecognizers.Add(scanTap);

            var qrFrameGrid = new Grid();
            Grid.SetRowSpan(qrFrameGrid, 2);
            qrFrameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12) });
            qrFrameGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            qrFrameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12) });
            qrFrameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
            qrFrameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            qrFrameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
            AddQrCorner(qrFrameGrid, 0, 0);
            AddQrCorner(qrFrameGrid, 0, 2);
            AddQrCorner(qrFrameGrid, 2, 0);
            AddQrCorner(qrFrameGrid, 2, 2);
            var qrFrameFill = new BoxView {
                BackgroundColor = Color.White,
                Margin = new Thickness(2)
            };
            Grid.SetRowSpan(qrFrameFill, 3);
            Grid.SetColumnSpan(qrFrameFill, 3);
            qrFrameGrid.Children.Add(qrFrameFill);
            scannerGrid.Children.Add(qrFrameGrid);

            var scannedImage = new CachedImage { InputTransparent = true };
            Grid.SetRowSpan(scannedImage, 2);
            scannedImage.SetBinding(CachedImage.SourceProperty, new Binding("CodeScanned", converter: qrScannedToImageConverter));
            scannedImage.Aspect = Aspect.AspectFit;
            scannedImage.VerticalOptions = LayoutOptions.Center;
            scannedImage.HorizontalOptions = LayoutOptions.Center;
            scannerGrid.Children.Add(scannedImage);

            var scanQrLabel = new StaticLabel();
            scanQrLabel.SetValue(StaticLabel.StaticSizeProperty, 14d);
            Grid.SetRow(scanQrLabel, 1);
            scanQrLabel.Text = TranslateText("ScanQRCodeUppercase");
            scanQrLabel.InputTransparent = true;
            scanQrLabel.Style = GetStyle("pinkLabel");
            scanQrLabel.VerticalOptions = LayoutOptions.Center;
            scanQrLabel.VerticalTextAlignment = TextAlignment.Center;
            scanQrLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            scanQrLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CodeScanned", converter: negateBooleanConverter));
            scannerGrid.Children.Add(scanQrLabel);

            var applianceIdStack = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            Grid.SetColumn(applianceIdStack, 1);

            var applianceIdCaption = new StaticLabel();
            applianceIdCaption.SetValue(StaticLabel.StaticSizeProperty, 14d);
            applianceIdCaption.Text = TranslateText("ApplianceIDUppercase");
            applianceIdCaption.Style = GetStyle("qrLabel");
            applianceIdCaption.TextColor = Color.FromRgb(170, 170, 170);
            applianceIdCaption.VerticalOptions = LayoutOptions.EndAndExpand;
            applianceIdCaption.VerticalTextAlignment = TextAlignment.End;
            applianceIdStack.Children.Add(applianceIdCaption);

            applianceIdLabel.SetValue(StaticLabel.StaticSizeProperty, 14d);
            applianceIdLabel.AutomationId = "lblQRApplianceId";
            applianceIdLabel.SetBinding(Label.TextProperty, new Binding("ApplianceId", converter: qrIdToStringConverter));
            applianceIdLabel.Style = GetStyle("qrLabel");
            applianceIdLabel.VerticalOptions = LayoutOptions.StartAndExpand;
            applianceIdLabel.VerticalTextAlignment = TextAlignment.Start;
            applianceIdStack.Children.Add(applianceIdLabel);
            scannerGrid.Children.Add(applianceIdStack);

            var pinStack = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            Grid.SetRow(pinStack, 1);
            Grid.SetColumn(pinStack, 1);

            var pinCaption = new StaticLabel();
            pinCaption.SetValue(StaticLabel.StaticSizeProperty, 14d);
            pinCaption.Text = TranslateText("PinUppercase");
            pinCaption.Style = GetStyle("qrLabel");
            pinCaption.VerticalOptions = LayoutOptions.EndAndExpand;
            pinCaption.VerticalTextAlignment = TextAlignment.End;
            pinStack.Children.Add(pinCaption);

            pinLabel.SetValue(StaticLabel.StaticSizeProperty, 14d);
            pinLabel.AutomationId = "lblQRPin";
            pinLabel.SetBinding(Label.TextProperty, new Binding("Pin", converter: qrPinToStringConverter));
            pinLabel.Style = GetStyle("qrLabel");
            pinLabel.VerticalOptions = LayoutOptions.StartAndExpand;
            pinLabel.VerticalTextAlignment = TextAlignment.Start;
            pinStack.Children.Add(pinLabel);
            scannerGrid.Children.Add(pinStack);

            var innerFrame = new Frame {
                BackgroundColor = Color.White,
                CornerRadius = 6f,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = scannerGrid
            };
            var borderFrame = new Frame {
                BackgroundColor = Color.FromRgb(224, 231, 239),
                CornerRadius = 6f,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(1),
                Content = innerFrame
            };
            var outerFrame = new Frame {
                BackgroundColor = Color.White,
                HeightRequest = 180,
                Padding = new Thickness(10),
                OutlineColor = Color.FromRgb(224, 231, 239),
                CornerRadius = 6f,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = borderFrame
            };
            var cardSizeStack = new StackLayout {
                HeightRequest = 180,
                WidthRequest = 351,
                HorizontalOptions = LayoutOptions.Center
            };
            cardSizeStack.Children.Add(outerFrame);
            var cardStack = new StackLayout {
                Padding = new Thickness(14, 26, 14, 26),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(cardStack, 0);
            cardStack.Children.Add(cardSizeStack);
            bodyGrid.Children.Add(cardStack);

            // Instructions
            var instructionsView = new ContentView {
                AutomationId = "contInstructions",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(instructionsView, 1);
            instructionsView.SetBinding(VisualElement.IsVisibleProperty, "ShowInstructions");

            var instructionsStack = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Spacing = 0
            };
            var instructionsScroll = new ScrollView {
                AutomationId = "scrollInstructions",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var instructionsGrid = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(35, 0, 35, 0),
                RowSpacing = 10
            };
            instructionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            instructionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            instructionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var qrInstructionsLabel = new Label {
                AutomationId = "lblQRInstuctions1",
                Text = TranslateText("AddApplianceQRInstructions"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = GetStyle("lightColorLabel")
            };
            Grid.SetRow(qrInstructionsLabel, 0);
            instructionsGrid.Children.Add(qrInstructionsLabel);

            var qrHelpLabel = new Label {
                AutomationId = "lblQRHelp",
                Text = TranslateText("AddApplianceQRHelp"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = GetStyle("lightColorLabel")
            };
            Grid.SetRow(qrHelpLabel, 1);
            instructionsGrid.Children.Add(qrHelpLabel);

            var helpFindCodeStack = new StackLayout {
                AutomationId = "btnHelpFindCode",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(helpFindCodeStack, 2);
            var helpFindCodeLabel = new Label {
                Text = TranslateText("HelpMeFindTheCode"),
                HeightRequest = 55,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = GetStyle("boldColouredHyperlink")
            };
            helpFindCodeLabel.GestureRecognizers.Add(CreateTapCommand("HelpLinkCommand"));
            helpFindCodeStack.Children.Add(helpFindCodeLabel);
            instructionsGrid.Children.Add(helpFindCodeStack);

            instructionsScroll.Content = instructionsGrid;
            instructionsStack.Children.Add(instructionsScroll);

            var skipToManualStack = new StackLayout {
                AutomationId = "btnSkipToManualEnter",
                BackgroundColor = Color.White,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            var manualEntryTap = CreateTapCommand("ManualEntryCommand");
            manualEntryTap.CommandParameter = applianceIdEntry;
            skipToManualStack.GestureRecognizers.Add(manualEntryTap);
            skipToManualStack.Children.Add(new Label {
                Text = TranslateText("SkipToManualEnter"),
                Style = GetStyle("bottomButtonLabel"),
                HorizontalTextAlignment = TextAlignment.Center
            });
            instructionsStack.Children.Add(skipToManualStack);

            instructionsView.Content = instructionsStack;
            bodyGrid.Children.Add(instructionsView);

            // Code scanned
            var codeScannedView = new ContentView {
                AutomationId = "contCodeScanned",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(codeScannedView, 1);
            codeScannedView.SetBinding(VisualElement.IsVisibleProperty, "CodeScanned");

            var codeScannedScroll = new ScrollView {
                AutomationId = "scrollCodeScanned",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var codeScannedStack = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 2,
                Padding = new Thickness(0)
            };
            var scannedEntriesStack = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 19,
                Padding = new Thickness(20, 0, 20, 0),
                WidthRequest = 351,
                HorizontalOptions = LayoutOptions.Center
            };
            SetUpEntry(scannedApplianceIdEntry, "txtScannedQRApplianceID", "ApplianceId", "EnterApplianceId");
            scannedEntriesStack.Children.Add(scannedApplianceIdEntry);
            SetUpEntry(scannedPinEntry, "txtScannedPin", "Pin", "EnterPin");
            scannedEntriesStack.Children.Add(scannedPinEntry);
            codeScannedStack.Children.Add(scannedEntriesStack);
            codeScannedStack.Children.Add(CreateNextButton("btnCodeScannedNext", negateBooleanConverter));
            codeScannedScroll.Content = codeScannedStack;
            codeScannedView.Content = codeScannedScroll;
            bodyGrid.Children.Add(codeScannedView);

            // Manual entry
            var manualEntryView = new ContentView {
                AutomationId = "contManualEntry",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(manualEntryView, 1);
            manualEntryView.SetBinding(VisualElement.IsVisibleProperty, "ManualEntry");

            var manualEntryScroll = new ScrollView {
                AutomationId = "scrollManualEntry",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var manualEntryStack = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 2,
                Padding = new Thickness(0)
            };
            var manualEntriesStack = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 19,
                Padding = new Thickness(20, 0, 20, 0),
                WidthRequest = 351,
                HorizontalOptions = LayoutOptions.Center
            };
            SetUpEntry(applianceIdEntry, "txtApplianceId", "ApplianceId", "EnterApplianceId");
            manualEntriesStack.Children.Add(applianceIdEntry);
            SetUpEntry(pinEntry, "txtPin", "Pin", "EnterPin");
            manualEntriesStack.Children.Add(pinEntry);
            manualEntryStack.Children.Add(manualEntriesStack);
            manualEntryStack.Children.Add(CreateNextButton("btnManualEntryNext", negateBooleanConverter));
            manualEntryScroll.Content = manualEntryStack;
            manualEntryView.Content = manualEntryScroll;
            bodyGrid.Children.Add(manualEntryView);

            contentStack.Children.Add(bodyGrid);
            roundedCornerView.Children.Add(contentStack);
            mainStack.Children.Add(roundedCornerView);
            Content = mainStack;
        }

        /// <summary>
        /// Each corner fills a 12-unit corner cell. The white fill is added after them and spans
        /// all nine cells with a 2-unit margin, so it draws over the corners except for a 2-unit
        /// edge strip.
        /// </summary>
        private void AddQrCorner(Grid grid, int row, int column) {
            var corner = new BoxView();
            Grid.SetRow(corner, row);
            Grid.SetColumn(corner, column);
            corner.Style = GetStyle("qrCornerFrame");
            grid.Children.Add(corner);
        }

        private void SetUpEntry(RoundedEntry entry, string automationId, string textPath, string placeholderKey) {
            entry.AutomationId = automationId;
            entry.SetBinding(Entry.TextProperty, textPath);
            entry.Placeholder = TranslateText(placeholderKey);
            entry.Style = GetStyle("roundedEntry");
            // Both scanned and manual entries share this binding, so editing either updates the
            // same ApplianceId or Pin, capped at 20 characters.
            entry.Behaviors.Add(new EntryLengthValidator { MaxLength = 20 });
        }

        /// <summary>
        /// Called once per panel, so each panel gets its own button, but both buttons bind to the
        /// same NextCommand.
        /// </summary>
        private StackLayout CreateNextButton(string automationId, IValueConverter negateBooleanConverter) {
            var nextStack = new StackLayout {
                AutomationId = automationId,
                BackgroundColor = Color.White,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            // The Next button hides whenever IsBusy is true, so NextCommand cannot be tapped again
            // while work is in progress.
            nextStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", converter: negateBooleanConverter));
            nextStack.GestureRecognizers.Add(CreateTapCommand("NextCommand"));
            nextStack.Children.Add(new Label {
                Text = TranslateText("Next"),
                Style = GetStyle("bottomButtonLabel")
            });
            return nextStack;
        }

        /// <summary>
        /// Binding by path lets the command resolve from the inherited BindingContext and follow it
        /// if that context changes.
        /// </summary>
        private static TapGestureRecognizer CreateTapCommand(string commandPath) {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            return tap;
        }

        private Style GetStyle(string key) {
            object value;
            // Only the four converters are added to page Resources, so every style key here
            // resolves from Application.Current.Resources.
            if (!Resources.TryGetValue(key, out value))
                Application.Current.Resources.TryGetValue(key, out value);
            // Looks in the page's own Resources first, then the application's; if neither has the
            // key, value stays null and the cast yields null, so the element keeps its default
            // style.
            return (Style)value;
        }

        private static string TranslateText(string key) {
            // ProvideValue is called with a null service provider, so this only works while
            // TranslateExtension ignores it.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
