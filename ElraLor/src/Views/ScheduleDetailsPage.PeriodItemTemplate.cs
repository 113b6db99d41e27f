/*
 * Builds, in code, the list row shown for each schedule period on the schedule details page. The
 * row is a two-row, three-column grid holding a mode icon, the start time, the mode name, the time
 * until the next period and a delete icon. Display views bind to the row's period item. The two
 * tap areas bind their commands to the page's binding context and pass the period item as the
 * parameter. Styles and converters are looked up in Application.Current.Resources each time a cell
 * is built, so those keys must already be registered.
 */
using ElraLor.Common.Utils;
using ElraLor.ViewModels;
using FFImageLoading.Forms;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    public partial class ScheduleDetailsPage : ContentPage, INavigationAware
    {
        private sealed class PeriodItemTemplate
        {
            /// <summary>
            /// Kept so the tap commands can be bound through the page's BindingContext, because
            /// each cell's own binding context is its period item.
            /// </summary>
            private readonly ScheduleDetailsPage page;

            internal PeriodItemTemplate(ScheduleDetailsPage page)
            {
                this.page = page;
            }

            /// <summary>
            /// Builds a new view tree on every call, so no views are shared between rows.
            /// </summary>
            internal ViewCell LoadDataTemplate()
            {
                Grid grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = new Color(1, 1, 1, 1),
                    Padding = new Thickness(0, 0, 20, 0),
                    RowSpacing = 0,
                    AutomationId = "listItem"
                };
                // Two fixed rows of 34 give a 68-unit row, the same height the delete tap area
                // requests below.
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("34") });
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("34") });
                // Column 0 is fixed at 63 for the icon, which matches the delete tap area's width.
                // The two star columns split the remaining width equally.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("63") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });

                CachedImage icon = new CachedImage
                {
                    AutomationId = "icoMode"
                };
                Grid.SetRowSpan(icon, 2);
                // The icon image comes from the item's Mode, passed through the
                // ScheduleModeToIconConverter resource. The lookup and cast happen while the cell
                // is built.
                icon.SetBinding(CachedImage.SourceProperty, new Binding("Mode", converter: (IValueConverter)Application.Current.Resources["ScheduleModeToIconConverter"]));
                icon.Aspect = Aspect.AspectFit;
                icon.VerticalOptions = LayoutOptions.Center;
                icon.HorizontalOptions = LayoutOptions.Center;
                icon.Margin = new Thickness(0, 0, 0, 0);
                grid.Children.Add(icon);

                Label lblStartTime = new Label { AutomationId = "lblStartTime", Style = (Style)Application.Current.Resources["listTitleTextNoMargin"], FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("16"), VerticalOptions = LayoutOptions.End };
                Grid.SetColumn(lblStartTime, 1);
                lblStartTime.SetBinding(Label.TextProperty, new Binding("FormattedStartTime"));
                grid.Children.Add(lblStartTime);

                Label lblMode = new Label { AutomationId = "lblMode", Style = (Style)Application.Current.Resources["listSubtitleText"], VerticalOptions = LayoutOptions.Start };
                Grid.SetColumn(lblMode, 1);
                Grid.SetRow(lblMode, 1);
                lblMode.SetBinding(Label.TextProperty, new Binding("Mode", converter: (IValueConverter)Application.Current.Resources["ScheduleModeToStringConverter"]));
                grid.Children.Add(lblMode);

                // A transparent frame covers columns 0–1 across both rows, so a tap on the icon,
                // start time or mode label runs the change command. It is added after those views,
                // which puts it above them.
                Frame changePeriodMode = new Frame { AutomationId = "btnChangePeriodMode", Style = (Style)Application.Current.Resources["transparentFrame"], VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0) };
                Grid.SetRowSpan(changePeriodMode, 2);
                Grid.SetColumnSpan(changePeriodMode, 2);
                TapGestureRecognizer changePeriodTap = new TapGestureRecognizer();
                // Setting source to the page makes the path resolve against the page's view model.
                // The "." binding passes the row's own period item as the parameter.
                changePeriodTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ChangePeriodCommand", source: page));
                changePeriodTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                changePeriodMode.GestureRecognizers.Add(changePeriodTap);
                grid.Children.Add(changePeriodMode);

                // The delete icon sits in row 0, column 2, anchored bottom-right with a 3-unit
                // bottom margin. It has no gesture of its own; taps are handled by the frame added
                // last.
                CachedImage deleteMode = new CachedImage
                {
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("ic_small_timeblock_delete"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 0, 3)
                };
                Grid.SetColumn(deleteMode, 2);
                // AllowDelete controls both this icon and the delete tap area, so a period that
                // cannot be deleted shows neither.
                deleteMode.SetBinding(CachedImage.IsVisibleProperty, new Binding("AllowDelete"));
                grid.Children.Add(deleteMode);

                Label durationLable = new Label
                {
                    AutomationId = "lblPeriodDuration",
                    Style = (Style)Application.Current.Resources["listSubtitleText"],
                    TextColor = new Color(0.4470588266849518, 0.1411764770746231, 0.42352941632270813, 1),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(durationLable, 2);
                Grid.SetRow(durationLable, 1);
                durationLable.SetBinding(Label.TextProperty, new Binding("FormattedTimeUntilNextPeriod"));
                grid.Children.Add(durationLable);

                // The tap area is 63×68 at the right end of column 2 and spans both rows. Because
                // it is added last, it sits on top and also catches taps over the duration label.
                Frame deletePeriod = new Frame { AutomationId = "btnDeletePeriod", Style = (Style)Application.Current.Resources["transparentFrame"], WidthRequest = 63, HeightRequest = 68, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, Padding = new Thickness(0) };
                Grid.SetColumn(deletePeriod, 2);
                Grid.SetRowSpan(deletePeriod, 2);
                deletePeriod.SetBinding(Frame.IsVisibleProperty, new Binding("AllowDelete"));
                TapGestureRecognizer deletePeriodTap = new TapGestureRecognizer();
                deletePeriodTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeletePeriodCommand", source: page));
                deletePeriodTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                deletePeriod.GestureRecognizers.Add(deletePeriodTap);
                grid.Children.Add(deletePeriod);

                // The grid becomes the cell's root view.
                return new ViewCell { View = grid };
            }
        }
    }
}
