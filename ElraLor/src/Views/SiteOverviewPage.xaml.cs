/*
 * Builds the site overview in code: a header with site actions and four mode buttons, a zone list
 * of ZoneItemTemplate rows, an empty-state overlay and a faint environment watermark.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using ElraLor.Common.Behaviors;
using ElraLor.Common.Converters;
using ElraLor.Common.Effects;
using ElraLor.Common.Utils;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteOverviewPage : ContentPage
    {
        /// <summary>
        /// Registered under "Page" so zone rows can bind to this page's view model commands.
        /// </summary>
        private SiteOverviewPage Page;
        private ListView lstZones;
        private ContentView vwNoZones;

        public SiteOverviewPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the page in code; mode converters and overrides use parameters "1" to "4" in the
        /// order normal, eco, comfort, away.
        /// </summary>
        private void InitializeComponent()
        {
            Style FindStyle(string key) => (Style)Application.Current.Resources[key];
            string Translate(string key) => (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

            Frame CreateTapFrame(string automationId, string commandPath, View content)
            {
                var frame = new Frame
                {
                    AutomationId = automationId,
                    Style = FindStyle("transparentFrame"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 0, 0),
                    Content = content
                };
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
                frame.GestureRecognizers.Add(tap);
                return frame;
            }

            Page = this;
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("Page", Page);

            var siteIconConverter = new ZoneAppliancesToSiteIconConverter();
            var overrideModeToIconConverter = new SiteOverrideModeToIconConverter();
            var overrideModeToOpacityConverter = new SiteOverrideModeToOpacityConverter();
            var negateAndFontAttributeGroupConverter = new ValueConverterGroup();
            negateAndFontAttributeGroupConverter.Add(new NegateBooleanConverter());
            negateAndFontAttributeGroupConverter.Add(new BoolToFontAttributeConverter());

            Resources = new ResourceDictionary
            {
                { "NumberOfAppliancesToStringConverter", new NumberOfAppliancesToStringConverter() },
                { "NegateBooleanConverter", new NegateBooleanConverter() },
                { "BoolToFontAttributeConverter", new BoolToFontAttributeConverter() },
                { "ZoneAppliancesToWarningIconConverter", new ZoneAppliancesToWarningIconConverter() },
                { "ZoneAppliancesToSiteIconConverter", siteIconConverter },
                { "OverrideToIconConverter", new OverrideToIconConverter() },
                { "ModeToIconConverter", new ModeToIconConverter() },
                { "ModeToTempStringConverter", new ModeToTempStringConverter() },
                { "ModeToStringConverter", new ModeToStringConverter() },
                { "SiteOverrideModeToIconConverter", overrideModeToIconConverter },
                { "SiteOverrideModeToOpacityConverter", overrideModeToOpacityConverter },
                { "NegateAndFontAttributeGroupConverter", negateAndFontAttributeGroupConverter }
            };

            var rootGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                RowSpacing = 0,
                BackgroundColor = Color.FromRgb(47, 63, 81),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(232) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            rootGrid.Effects.Add(new SafeAreaPaddingEffect());

            // Header with site actions, site name and site-wide mode buttons
            var headerGrid = new Grid
            {
                Padding = new Thickness(5, 0, 5, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 18,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(60) },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(24) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(24) },
                    new ColumnDefinition { Width = new GridLength(24) },
                    new ColumnDefinition { Width = new GridLength(24) }
                }
            };

            var switchSiteFrame = CreateTapFrame("btnSwitchSite", "SwitchSiteCommand", new CachedImage
            {
                Source = "ic_control_hub",
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            });
            switchSiteFrame.SetBinding(VisualElement.IsVisibleProperty, "HasMoreThanOneSite");
            headerGrid.Children.Add(switchSiteFrame);

            var addSiteFrame = CreateTapFrame("btnAddSite", "OpenAddSiteCommand", new CachedImage
            {
                Source = "ic_add_hub_white",
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            });
            Grid.SetColumn(addSiteFrame, 2);
            headerGrid.Children.Add(addSiteFrame);

            var addProductZoneFrame = CreateTapFrame("btnAddProductZone", "AddProductZoneCommand", new CachedImage
            {
                Source = "ic_add_to",
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            });
            Grid.SetColumn(addProductZoneFrame, 3);
            headerGrid.Children.Add(addProductZoneFrame);

            var siteSettingsFrame = CreateTapFrame("btnSiteSettings", "SiteSettingsCommand", new CachedImage
            {
                Source = "ic_add_dots_white",
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            });
            Grid.SetColumn(siteSettingsFrame, 4);
            headerGrid.Children.Add(siteSettingsFrame);

            var siteGrid = new Grid
            {
                RowSpacing = 7,
                Padding = new Thickness(0, 0, 0, 5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            Grid.SetRow(siteGrid, 1);
            Grid.SetColumnSpan(siteGrid, 5);

            var siteImage = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center
            };
            siteImage.SetBinding(CachedImage.SourceProperty, new Binding("Zones", converter: siteIconConverter));
            siteGrid.Children.Add(siteImage);

            var siteNameLabel = new Label
            {
                AutomationId = "lblSiteName",
                Style = FindStyle("whiteColorPageTitle"),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            siteNameLabel.SetBinding(Label.TextProperty, "SelectedSite.Name");
            Grid.SetRow(siteNameLabel, 1);
            siteGrid.Children.Add(siteNameLabel);
            headerGrid.Children.Add(siteGrid);

            var modesGrid = new Grid
            {
                RowSpacing = 7,
                ColumnSpacing = 0,
                Padding = new Thickness(0, 10, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(80) },
                    new ColumnDefinition { Width = new GridLength(80) },
                    new ColumnDefinition { Width = new GridLength(80) },
                    new ColumnDefinition { Width = new GridLength(80) }
                }
            };
            Grid.SetRow(modesGrid, 2);
            Grid.SetColumnSpan(modesGrid, 5);
            modesGrid.SetBinding(VisualElement.IsEnabledProperty, "AtLeastOneZoneHasAppliances");

            string[] modeTextKeys = { "normal", "eco", "comfort", "away" };
            string[] modeButtonIds = { "btnNormal", "btnEco", "btnComfort", "btnAway" };

            for (var i = 0; i < modeTextKeys.Length; i++)
            {
                var modeImage = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Center
                };
                modeImage.SetBinding(CachedImage.SourceProperty, new Binding("AllZonesMode", converter: overrideModeToIconConverter, converterParameter: (i + 1).ToString()));
                modesGrid.Children.Add(modeImage, i, 0);
            }

            for (var i = 0; i < modeTextKeys.Length; i++)
            {
                var modeLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Text = Translate(modeTextKeys[i]),
                    Style = FindStyle("whiteColorLabel"),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Center
                };
                modeLabel.SetBinding(VisualElement.OpacityProperty, new Binding("AllZonesMode", converter: overrideModeToOpacityConverter, converterParameter: (i + 1).ToString()));
                modesGrid.Children.Add(modeLabel, i, 1);
            }

            for (var i = 0; i < modeButtonIds.Length; i++)
            {
                var modeFrame = CreateTapFrame(modeButtonIds[i], "OpenOverridePopupCommand", null);
                modeFrame.WidthRequest = 50;
                modeFrame.HorizontalOptions = LayoutOptions.Center;
                ((TapGestureRecognizer)modeFrame.GestureRecognizers[0]).CommandParameter = (i + 1).ToString();
                modesGrid.Children.Add(modeFrame, i, i + 1, 0, 2);
            }

            headerGrid.Children.Add(modesGrid);
            rootGrid.Children.Add(headerGrid);

            var circleImage = new CachedImage
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Source = "temp_circle",
                Aspect = Aspect.Fill,
                VerticalOptions = LayoutOptions.Start,
                Transformations =
                {
                    new TintTransformation { HexColor = "#FFFDFDFD", EnableSolidColor = true }
                }
            };
            Grid.SetRow(circleImage, 1);
            rootGrid.Children.Add(circleImage);

            // Zone list and empty state
            var zonesContainer = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgb(253, 253, 253)
            };
            Grid.SetRow(zonesContainer, 2);

            var zonesStack = new StackLayout
            {
                Spacing = 18,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Start
            };

            var zonesTitleStack = new StackLayout { Padding = new Thickness(16, 0, 0, 0) };
            zonesTitleStack.Children.Add(new Label
            {
                AutomationId = "lblZones",
                Text = Translate("ZonesUppercase"),
                Style = FindStyle("lightColorLabel")
            });
            zonesStack.Children.Add(zonesTitleStack);

            var zonesGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            lstZones = new ListView
            {
                AutomationId = "lstZones",
                HasUnevenRows = false,
                RowHeight = 68,
                IsPullToRefreshEnabled = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.FromRgb(236, 236, 236),
                BackgroundColor = Color.FromRgb(253, 253, 253),
                Footer = new Label(),
                ItemTemplate = new DataTemplate(new ZoneItemTemplate { Root = this }.LoadDataTemplate)
            };
            lstZones.SetBinding(ListView.SelectedItemProperty, "SelectedZone", BindingMode.TwoWay);
            lstZones.SetBinding(ListView.RefreshCommandProperty, "RefreshZonesAndAppliancesCommand");
            lstZones.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing", BindingMode.OneWay);
            lstZones.SetBinding(ListView.ItemsSourceProperty, "Zones");
            lstZones.SetBinding(ItemTappedAttached.CommandProperty, "ZoneSelectedCommand");
            zonesGrid.Children.Add(lstZones);

            vwNoZones = new ContentView
            {
                AutomationId = "contNoZones",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            vwNoZones.SetBinding(VisualElement.IsVisibleProperty, "HasNoZones");

            var noZonesGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            noZonesGrid.Children.Add(new CachedImage
            {
                Source = "ic_add_zone_plus",
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0)
            });

            var noZonesScroll = new ScrollView { AutomationId = "scrollMessage" };
            Grid.SetRow(noZonesScroll, 1);

            var noZonesMessageStack = new StackLayout
            {
                Padding = new Thickness(50, 0, 50, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(noZonesMessageStack, 1);
            noZonesMessageStack.Children.Add(new Label
            {
                AutomationId = "lblNoZonesTitle",
                Text = Translate("NoZonesUppercase"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FindStyle("boldLightColorLabel")
            });
            noZonesMessageStack.Children.Add(new Label
            {
                AutomationId = "lblNoZonesDetail",
                Text = Translate("NoZonesDetail"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FindStyle("lightColorLabel")
            });
            noZonesScroll.Content = noZonesMessageStack;
            noZonesGrid.Children.Add(noZonesScroll);
            vwNoZones.Content = noZonesGrid;
            zonesGrid.Children.Add(vwNoZones);

            zonesStack.Children.Add(zonesGrid);
            zonesContainer.Content = zonesStack;
            rootGrid.Children.Add(zonesContainer);

            var environmentLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                InputTransparent = true,
                FontSize = 100,
                Rotation = 315,
                TextColor = Color.Black,
                Opacity = 0.05,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRowSpan(environmentLabel, 3);
            environmentLabel.SetBinding(Label.TextProperty, "Environment");
            environmentLabel.SetBinding(VisualElement.IsVisibleProperty, "EnvironmentVisible");
            rootGrid.Children.Add(environmentLabel);

            Content = rootGrid;
        }
    }
}
