/*
 * Builds, in code, the row template for the zone list on the site overview page: a ViewCell
 * holding a white grid with a fixed 74-unit icon column, a star-width text column and a 74-unit
 * status column over two 34-unit rows. Each visual binds by path to the row's binding context, and
 * converters and styles are looked up by key through FindStaticResource, first in Root's resources
 * and then in the application's. The tappable frame in the status column takes its command from
 * the page's binding context via FindReference and its parameter from the row's Id. Root must be
 * assigned before LoadDataTemplate runs, because both lookups search it.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ElraLor.Views {
    public partial class SiteOverviewPage : ContentPage {
        private sealed partial class ZoneItemTemplate {
            /// <summary>
            /// Page whose resources and name scope the lookups search; if it is null, resource
            /// lookups fall back to the application and the command lookup throws.
            /// </summary>
            internal SiteOverviewPage Root;

            // The row's parents for resource and name lookups: the page that hosts the list.
            private object[] parentValues => new object[] { Root };

            /// <summary>
            /// Each call builds a new, independent cell tree, and each cell gets its own NameScope
            /// for names registered inside it.
            /// </summary>
            internal object LoadDataTemplate() {
                var tplZone = new ViewCell();
                NameScope.SetNameScope(tplZone, new NameScope());

                var listItemLabels = new Grid {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = new Color(1d, 1d, 1d, 1d),
                    AutomationId = "listItem"
                };
                // Two 34-unit rows give a 68-unit row height.
                listItemLabels.RowDefinitions.Add(new RowDefinition { Height = new GridLength(34) });
                listItemLabels.RowDefinitions.Add(new RowDefinition { Height = new GridLength(34) });
                // With 74-unit columns on both sides, the middle column gets whatever width is
                // left after 148 units.
                listItemLabels.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(74) });
                listItemLabels.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                listItemLabels.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(74) });

                var icoIcon = new CachedImage {
                    AutomationId = "icoIcon",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                icoIcon.SetBinding(CachedImage.SourceProperty, "Icon");
                // No column is set, so the icon sits in column 0 and spans both rows.
                Grid.SetRowSpan(icoIcon, 2);
                listItemLabels.Children.Add(icoIcon);

                // Also placed in column 0 across both rows; since it is added after icoIcon, it is
                // drawn over it.
                var icoZoneError = new CachedImage {
                    AutomationId = "icoZoneError",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The source comes from the item's DirectAppliances through a converter; a missing
                // resource key throws KeyNotFoundException while the template is being built, not
                // when it is bound.
                icoZoneError.SetBinding(CachedImage.SourceProperty,
                    new Binding("DirectAppliances", converter: (IValueConverter)FindStaticResource("ZoneAppliancesToWarningIconConverter")));
                Grid.SetRowSpan(icoZoneError, 2);
                listItemLabels.Children.Add(icoZoneError);

                var zoneLabels = new StackLayout {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(zoneLabels, 1);
                Grid.SetRowSpan(zoneLabels, 2);

                var lblZoneName = new Label {
                    AutomationId = "lblZoneName",
                    Style = (Style)FindStaticResource("listTitleTextNoMargin")
                };
                lblZoneName.SetBinding(Label.TextProperty, "ZoneName");
                zoneLabels.Children.Add(lblZoneName);

                var lblZoneSubtitle = new Label {
                    AutomationId = "lblZoneSubtitle",
                    Style = (Style)FindStaticResource("listSubtitleText")
                };
                // HasAppliances also controls the visibility of the status icons and the mode
                // label, and whether the tap frame is enabled.
                lblZoneSubtitle.SetBinding(VisualElement.IsVisibleProperty, "HasAppliances");
                lblZoneSubtitle.SetBinding(Label.TextProperty,
                    new Binding("DirectZoneSetting", converter: (IValueConverter)FindStaticResource("ModeToTempStringConverter")));
                zoneLabels.Children.Add(lblZoneSubtitle);
                listItemLabels.Children.Add(zoneLabels);

                var zoneIcons = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Spacing = 10d,
                    Padding = new Thickness(0)
                };
                // Row 0 by default; with EndAndExpand, the icons sit at the bottom of the first
                // row, directly above the mode label in row 1.
                Grid.SetColumn(zoneIcons, 2);
                zoneIcons.SetBinding(VisualElement.IsVisibleProperty, "HasAppliances");

                var imgZoneOverrideIcon = new CachedImage {
                    AutomationId = "imgZoneOverrideIcon",
                    Aspect = Aspect.AspectFit
                };
                imgZoneOverrideIcon.SetBinding(CachedImage.SourceProperty,
                    new Binding("DirectZoneSetting", converter: (IValueConverter)FindStaticResource("OverrideToIconConverter")));
                zoneIcons.Children.Add(imgZoneOverrideIcon);

                var imgZoneModeIcon = new CachedImage {
                    AutomationId = "imgZoneModeIcon",
                    Aspect = Aspect.AspectFit
                };
                imgZoneModeIcon.SetBinding(CachedImage.SourceProperty,
                    new Binding("DirectZoneSetting", converter: (IValueConverter)FindStaticResource("ModeToIconConverter")));
                zoneIcons.Children.Add(imgZoneModeIcon);
                listItemLabels.Children.Add(zoneIcons);

                var zoneMode = new StackLayout {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetColumn(zoneMode, 2);
                Grid.SetRow(zoneMode, 1);
                zoneMode.SetBinding(VisualElement.IsVisibleProperty, "HasAppliances");

                var lblZoneMode = new Label {
                    AutomationId = "lblZoneMode",
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    Style = (Style)FindStaticResource("darkColorLabel"),
                    TextColor = new Color(0.35686275362968445d, 0.43529412150382996d, 0.5058823823928833d, 1d)
                };
                lblZoneMode.SetBinding(Label.TextProperty,
                    new Binding("DirectZoneSetting", converter: (IValueConverter)FindStaticResource("ModeToStringConverter")));
                zoneMode.Children.Add(lblZoneMode);
                listItemLabels.Children.Add(zoneMode);

                // Covers all of column 2 across both rows and is added last, so it lies over the
                // icons and mode label and receives taps there.
                var btnOpenZoneOverride = new Frame {
                    AutomationId = "btnOpenZoneOverride",
                    Style = (Style)FindStaticResource("transparentFrame"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 0, 0)
                };
                Grid.SetColumn(btnOpenZoneOverride, 2);
                Grid.SetRowSpan(btnOpenZoneOverride, 2);
                btnOpenZoneOverride.SetBinding(VisualElement.IsEnabledProperty, "HasAppliances");

                var openOverrideTap = new TapGestureRecognizer();
                openOverrideTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.OpenNowOverridePopupCommand", source: FindReference("Page")));
                // The row item's Id is passed, so the command receives the zone that was tapped.
                openOverrideTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Id");
                btnOpenZoneOverride.GestureRecognizers.Add(openOverrideTap);
                listItemLabels.Children.Add(btnOpenZoneOverride);

                tplZone.View = listItemLabels;
                return tplZone;
            }

            /// <summary>
            /// Checks Root's own Resources first and the application's second, and returns the
            /// first match, so a page-level key hides an application-level key of the same name; if
            /// neither has the key, it throws.
            /// </summary>
            private object FindStaticResource(string key) {
                if (parentValues != null) {
                    foreach (var value in parentValues) {
                        if (value is VisualElement element && element.Resources != null
                            && element.Resources.TryGetValue(key, out var resource))
                            return resource;
                    }
                }
                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out var appResource))
                    return appResource;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Searches only the name scope attached to Root and has no application-level fallback;
            /// it throws if Root is not a BindableObject, has no name scope, or has no element
            /// registered under the name.
            /// </summary>
            private object FindReference(string name) {
                if (parentValues != null) {
                    foreach (var value in parentValues) {
                        if (value is BindableObject bindable) {
                            var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                            if (found != null)
                                return found;
                        }
                    }
                }
                throw new KeyNotFoundException($"Can not find the object referenced by {name}");
            }
        }
    }
}
