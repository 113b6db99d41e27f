/*
 * Builds the list row for one appliance on the zone overview page in code: a two-row, three-column
 * grid holding an icon, a warning image, name and model labels, and a tap area that opens a
 * context command. The row's contents bind to the cell's binding context, while the tap command
 * binds through the page found in parentValues. Styles and the converter come from resources of
 * elements in parentValues first, then from application resources. If parentValues is null, only
 * application resources are searched and the command binding gets no page source.
 */
using System.Linq;
using Xamarin.Forms;
using FFImageLoading.Forms;
using ElraLor.Controls;

namespace ElraLor.Views
{
    public partial class ZoneOverviewPage : GradientContentPage
    {
        private sealed partial class ApplianceItemTemplate
        {
            /// <summary>
            /// Searched in order by FindResource and FindPage, so the first matching entry wins.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = new Color(1d, 1d, 1d, 1d),
                    AutomationId = "listItem"
                };
                // Two fixed 34-unit rows give a 68-unit row, and every child spans both rows so it
                // centres in that height.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(34) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(34) });
                // Columns are a 74-unit icon column, a star column for the text that takes the
                // remaining width, and a 60-unit column for the context tap area.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(74) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

                var applianceIcon = new CachedImage
                {
                    Source = ImageSource.FromFile("ic_panel"),
                    AutomationId = "imgApplianceIcon",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetRowSpan(applianceIcon, 2);
                grid.Children.Add(applianceIcon);

                var applianceError = new CachedImage
                {
                    AutomationId = "imgApplianceError",
                    Source = ImageSource.FromFile("ic_danger_yellow"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The warning image sits in the same cell as the appliance icon and is added after
                // it, so it is drawn on top of the icon.
                Grid.SetRowSpan(applianceError, 2);
                // Shown only while the item's IsConnected is false, because the converter inverts
                // the bound value.
                applianceError.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("IsConnected", converter: (IValueConverter)FindResource("NegateBooleanConverter")));
                grid.Children.Add(applianceError);

                var textStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(textStack, 1);
                Grid.SetRowSpan(textStack, 2);

                var nameLabel = new Label
                {
                    AutomationId = "lblApplianceName",
                    Style = (Style)FindResource("listTitleTextNoMargin"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("FriendlyName"));
                textStack.Children.Add(nameLabel);

                var modelLabel = new Label
                {
                    AutomationId = "lblApplianceModel",
                    Style = (Style)FindResource("listSubtitleText"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                modelLabel.SetBinding(Label.TextProperty, new Binding("ProductModelName"));
                textStack.Children.Add(modelLabel);

                grid.Children.Add(textStack);

                var contextFrame = new Frame
                {
                    AutomationId = "btnApplianceContext",
                    Style = (Style)FindResource("transparentFrame"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0d)
                };
                Grid.SetColumn(contextFrame, 2);
                Grid.SetRowSpan(contextFrame, 2);

                var contextTap = new TapGestureRecognizer();
                // The cell's binding context is the item, so the command is read from the page's
                // BindingContext, with the page as the binding source.
                contextTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.OpenApplianceContextCommand", source: FindPage()));
                // The path "." passes the whole item as the command parameter, telling the command
                // which appliance was tapped.
                contextTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                contextFrame.GestureRecognizers.Add(contextTap);

                contextFrame.Content = new CachedImage
                {
                    Source = ImageSource.FromFile("ic_small_dots"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0d, 0d, 0d, 0d)
                };
                grid.Children.Add(contextFrame);

                cell.View = grid;
                return cell;
            }

            private ZoneOverviewPage FindPage()
            {
                // Returns null when parentValues is null or holds no ZoneOverviewPage.
                return parentValues?.OfType<ZoneOverviewPage>().FirstOrDefault();
            }

            /// <summary>
            /// Returns null when the key is in no searched dictionary, so the callers' casts then
            /// set a null Style or converter.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // Entries that are not VisualElements, or that have no Resources, are
                        // skipped.
                        if (parent is VisualElement element
                            && element.Resources != null
                            && element.Resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }
                    }
                }

                // Application resources are consulted only after every entry in parentValues has
                // missed, so page-level values override app-level ones with the same key.
                if (Application.Current?.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }

                return null;
            }
        }
    }
}
