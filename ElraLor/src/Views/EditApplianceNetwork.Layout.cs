/*
 * Builds the Wi-Fi setup page's view tree in code: a header with back and close icons, three
 * sections (Wi-Fi name, proxy, static IP) and a save bar, all bound by path to the page's
 * BindingContext. InitializeComponent fills the page Resources with converters first, so later
 * converter lookups resolve locally, while style keys fall back to application resources. Each
 * section header lays a transparent frame over itself that sends the section's name to
 * ExpandSectionCommand. The proxy and static IP field stacks start at zero height and opacity.
 */
using ElraLor.Common.Converters;
using ElraLor.Common.Effects;
using ElraLor.Common.Utils;
using ElraLor.Controls;
using ElraLor.ViewModels;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
	public partial class EditApplianceNetwork : ContentPage
	{
        private Grid grdHeader;
        private Label lblProxy, lblStaticIP;
        /// <summary>
        /// Assigned only in InitializeComponent and null until it runs.
        /// </summary>
        private StackLayout stkProxy, stkStaticIP, mainLayout;

        /// <summary>
        /// Re-checks whether the appliance is online on each connectivity change; BindingContext
        /// must be an EditApplianceNetworkViewModel, or the as-cast yields null.
        /// </summary>
        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            (BindingContext as EditApplianceNetworkViewModel).IsApplianceOnline();
        }

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "NegateBooleanConverter", new NegateBooleanConverter() },
                { "FirstErrorConverter", new FirstErrorConverter() },
                { "FirstErrorToVisibilityConverter", new FirstErrorToVisibilityConverter() },
                { "FirstErrorToPlaceholderColorConverter", new FirstErrorToPlaceholderColorConverter() },
                { "FirstErrorToTextColorConverter", new FirstErrorToTextColorConverter() },
                { "WiFiNameConverter", new WiFiNameConverter() }
            };

            // Header with back button, title and close button
            grdHeader = new Grid
            {
                Padding = new Thickness(14, 0, 14, 0),
                RowDefinitions = { new RowDefinition { Height = 60 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 24 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 24 }
                }
            };
            grdHeader.Children.Add(CreateIconButton("ic_back", "btnBack", "BackCommand"));
            var titleLabel = new Label
            {
                Text = Translate("WiFiSetup"),
                Style = GetResource<Style>("darkColorPageTitle"),
                AutomationId = "lblTitle"
            };
            Grid.SetColumn(titleLabel, 1);
            grdHeader.Children.Add(titleLabel);
            var closeButton = CreateIconButton("ic_close", "btnClose", "CloseCommand");
            Grid.SetColumn(closeButton, 2);
            grdHeader.Children.Add(closeButton);

            // Wi-Fi network section
            var ssidLabel = new Label { AutomationId = "lblSSID" };
            ssidLabel.SetBinding(Label.TextProperty, new Binding("ApplianceNetworkSettings.SSID", converter: GetResource<IValueConverter>("WiFiNameConverter")));
            ssidLabel.SetBinding(Label.TextColorProperty, new Binding("ApplianceNetworkSettings.Errors[SSID]", converter: GetResource<IValueConverter>("FirstErrorToTextColorConverter")));
            var ssidSection = CreateSectionLayout();
            ssidSection.Children.Add(CreateSectionHeader("WifiName", "lblWiFiNameTitle", ssidLabel, "SSID", "frameSSID", new Thickness(0, 0, 0, 19)));

            // Proxy section
            lblProxy = new Label();
            lblProxy.SetBinding(Label.TextProperty, "ProxyLabelText");
            stkProxy = CreateCollapsedFields();
            stkProxy.Children.Add(CreateEntry("ProxyAddress", "ProxyServer", "txtProxyAddress", true));
            stkProxy.Children.Add(CreateEntry("ProxyPort", "ProxyPort", "txtProxyPort", true));
            stkProxy.Children.Add(CreateEntry("ProxyUsername", "Username", "txtProxyUsername", false));
            stkProxy.Children.Add(CreateEntry("ProxyPassword", "Password", "txtProxyPassword", false, true));
            var proxySection = CreateSectionLayout();
            proxySection.Children.Add(CreateSectionHeader("Proxy", "lblProxyTitle", lblProxy, "Proxy", null, new Thickness(0)));
            proxySection.Children.Add(stkProxy);

            // Static IP section
            lblStaticIP = new Label { AutomationId = "lblStaticIPTitle" };
            lblStaticIP.SetBinding(Label.TextProperty, "StaticIPLabelText");
            stkStaticIP = CreateCollapsedFields();
            stkStaticIP.Children.Add(CreateEntry("StaticIP", "IPAddress", "txtStaticIP", true));
            stkStaticIP.Children.Add(CreateEntry("StaticIPGateway", "Gateway", "txtGateway", true));
            stkStaticIP.Children.Add(CreateEntry("StaticIPSubnet", "Netmask", "txtNetmask", true));
            stkStaticIP.Children.Add(CreateEntry("DnsServer1", "DNS1", "txtDNS1", true));
            stkStaticIP.Children.Add(CreateEntry("DnsServer2", "DNS2", "txtDNS2", true));
            var staticIPSection = CreateSectionLayout();
            staticIPSection.Children.Add(CreateSectionHeader("IP", "lblStaticIPTitle", lblStaticIP, "StaticIP", "frameStaticIP", new Thickness(0)));
            staticIPSection.Children.Add(stkStaticIP);

            var sections = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Spacing = 26
            };
            sections.Children.Add(ssidSection);
            sections.Children.Add(proxySection);
            sections.Children.Add(staticIPSection);

            // Save button
            var saveButton = new StackLayout
            {
                BackgroundColor = Color.White,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                AutomationId = "btnSave"
            };
            AddTapCommand(saveButton, "NextCommand");
            saveButton.Children.Add(new Label
            {
                Text = Translate("SaveSettingsAndConnect"),
                Style = GetResource<Style>("boldPurpleBottomButtonLabel")
            });

            var scrollContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 40, 0, 0)
            };
            scrollContent.Children.Add(sections);
            scrollContent.Children.Add(saveButton);

            var scrollView = new ScrollView
            {
                AutomationId = "scrollEditNetwork",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = scrollContent
            };

            var pageLayout = new StackLayout { Style = GetResource<Style>("fullHeightNoSpacing") };
            pageLayout.Effects.Add(new SafeAreaPaddingBottomEffect());
            pageLayout.Children.Add(grdHeader);
            pageLayout.Children.Add(scrollView);

            var roundedView = new RoundedCornerView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Spacing = 0
            };
            roundedView.Children.Add(pageLayout);

            mainLayout = new StackLayout { Style = GetResource<Style>("mainLayout") };
            mainLayout.Effects.Add(new SafeAreaPaddingEffect());
            mainLayout.Children.Add(roundedView);

            Content = mainLayout;
        }

        /// <summary>
        /// The returned frame fills its grid cell and centers the icon inside it; callers that
        /// never call Grid.SetColumn, such as the back button, land in column 0.
        /// </summary>
        private Frame CreateIconButton(string icon, string automationId, string commandPath)
        {
            var frame = new Frame
            {
                Style = GetResource<Style>("transparentFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                AutomationId = automationId,
                Content = new CachedImage
                {
                    Source = ImageSource.FromFile(icon),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                }
            };
            AddTapCommand(frame, commandPath);
            return frame;
        }

        /// <summary>
        /// Builds a grid with two auto-height rows, a star column for text and a 41-wide column for
        /// the arrow.
        /// </summary>
        private Grid CreateSectionHeader(string titleKey, string titleAutomationId, Label valueLabel, string sectionName, string frameAutomationId, Thickness padding)
        {
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = padding,
                RowSpacing = 6,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 41 }
                }
            };

            var titleLabel = new Label
            {
                Text = Translate(titleKey),
                Style = GetResource<Style>("lightColorLabel"),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutomationId = titleAutomationId
            };
            Grid.SetRow(titleLabel, 0);
            grid.Children.Add(titleLabel);

            // Overwrites the caller's label style and alignment but keeps bindings the caller
            // already set on it.
            valueLabel.Style = GetResource<Style>("expandableTitleLabel");
            valueLabel.HorizontalTextAlignment = TextAlignment.Start;
            valueLabel.VerticalTextAlignment = TextAlignment.Center;
            valueLabel.VerticalOptions = LayoutOptions.FillAndExpand;
            valueLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            Grid.SetRow(valueLabel, 1);
            grid.Children.Add(valueLabel);

            // The proxy header passes null, so this frame has no AutomationId there.
            var frame = new Frame
            {
                Style = GetResource<Style>("transparentFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = frameAutomationId
            };
            // Spanning both rows and columns, and added after the labels, makes the frame sit
            // above them so a tap anywhere on the header reaches it.
            Grid.SetRowSpan(frame, 2);
            Grid.SetColumnSpan(frame, 2);
            AddTapCommand(frame, "ExpandSectionCommand", sectionName);
            grid.Children.Add(frame);

            var arrow = new CachedImage
            {
                Source = ImageSource.FromFile("ic_small_arrow"),
                InputTransparent = true,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(arrow, 0);
            Grid.SetColumn(arrow, 1);
            grid.Children.Add(arrow);

            return grid;
        }

        private static StackLayout CreateSectionLayout()
        {
            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(19, 0, 17, 0),
                Spacing = 19
            };
        }

        /// <summary>
        /// Zero opacity plus a zero height request hide the fields; nothing in this code changes
        /// them.
        /// </summary>
        private static StackLayout CreateCollapsedFields()
        {
            return new StackLayout
            {
                Opacity = 0,
                Spacing = 19,
                Padding = new Thickness(0),
                HeightRequest = 0
            };
        }

        private RoundedEntry CreateEntry(string property, string placeholderKey, string automationId, bool validated, bool isPassword = false)
        {
            var entry = new RoundedEntry
            {
                Placeholder = Translate(placeholderKey),
                Style = GetResource<Style>("roundedEntry"),
                AutomationId = automationId
            };
            // For example, "ProxyPort" binds to "ApplianceNetworkSettings.ProxyPort".
            entry.SetBinding(Entry.TextProperty, "ApplianceNetworkSettings." + property);
            if (isPassword)
                entry.IsPassword = true;
            // Only validated entries get error bindings; the proxy username and password entries
            // get neither a text-color nor an error binding.
            if (validated)
            {
                // The same property name keys the Errors indexer, e.g.
                // "ApplianceNetworkSettings.Errors[ProxyPort]".
                var errorsPath = "ApplianceNetworkSettings.Errors[" + property + "]";
                entry.SetBinding(Entry.TextColorProperty, new Binding(errorsPath, converter: GetResource<IValueConverter>("FirstErrorToTextColorConverter")));
                entry.SetBinding(Common.Validation.Validation.ErrorsProperty, errorsPath);
            }
            return entry;
        }

        private static void AddTapCommand(View view, string commandPath, object parameter = null)
        {
            var tap = new TapGestureRecognizer();
            // Binds the command by path against the view's inherited BindingContext, so the
            // command is resolved only once that context is set.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            // A null parameter leaves CommandParameter at its default.
            if (parameter != null)
                tap.CommandParameter = parameter;
            view.GestureRecognizers.Add(tap);
        }

        private static string Translate(string key)
        {
            // Calls the markup extension directly with no service provider and casts its result to
            // string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private T GetResource<T>(string key)
        {
            // A page-level entry wins; otherwise the application dictionary's indexer is used,
            // which throws if the key is absent, and the cast throws if the stored value is not a
            // T.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}
