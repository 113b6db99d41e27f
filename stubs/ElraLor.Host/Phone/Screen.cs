// The phone's text screen in place of the renderers: prints the page on top from its element tree and touches its numbered elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;

namespace ElraLor.Host
{
    public sealed class Screen
    {
        /// <summary>Hooks for the popup library: its stack of popup pages (top last), a popup's background tapped, the back key.</summary>
        public static Func<IReadOnlyList<Page>> Popups = () => Array.Empty<Page>();
        public static Action<Page> TapBackground = page => { };
        public static Action<Action> PopupBack = pageBack => pageBack();

        /// <summary>Hook for what a renderer draws on a tab besides its title (e.g. a badge).</summary>
        public static Func<TabbedPage, int, string> TabMark = (tabs, index) => "";

        /// <summary>The licence notice that Syncfusion's controls show while unlicensed (null: none).</summary>
        public static Func<string> LicenseNotice = () => null;

        readonly List<object> targets = new List<object>();
        readonly List<Page> shown = new List<Page>();
        readonly List<Overlay> overlays = new List<Overlay>();
        readonly ConditionalWeakTable<View, Dictionary<object, View>> itemViews = new ConditionalWeakTable<View, Dictionary<object, View>>();
        readonly MainLoop loop;
        StringBuilder text;

        public Screen(MainLoop loop)
        {
            this.loop = loop;
        }

        // A line over the page (dialog, toast, phone state); an alert gets a number and closes when tapped; a notice shows once.
        sealed class Overlay : IDisposable
        {
            public List<Overlay> List;
            public string Text;
            public bool Alert;
            public bool Once;

            public void Dispose()
            {
                lock (List)
                {
                    List.Remove(this);
                }
            }
        }

        sealed record Row(ListView List, int Index, Cell Cell, int Group = -1);

        sealed record Item(View Owner, int Index, object Value);

        sealed record Tab(TabbedPage Tabs, Page Page);

        /// <summary>Shows a line below the page until disposed or the duration passes; callable from any thread.</summary>
        public IDisposable Show(string line, bool alert = false, TimeSpan? duration = null, bool once = false)
        {
            var overlay = new Overlay { List = overlays, Text = line, Alert = alert, Once = once };
            lock (overlays)
            {
                overlays.Add(overlay);
            }
            if (duration != null)
            {
                loop.StartTimer(duration.Value, () =>
                {
                    overlay.Dispose();
                    return false;
                });
            }
            return overlay;
        }

        /// <summary>A line shown on the next screen only.</summary>
        public void Notice(string line) => Show("(" + line + ")", once: true);

        /// <summary>Called once a screen is printed: notices are gone.</summary>
        public void Seen()
        {
            lock (overlays)
            {
                overlays.RemoveAll(overlay => overlay.Once);
            }
        }

        static Page TopModalOrMain()
        {
            var app = Application.Current;
            var modals = app?.NavigationProxy.ModalStack;
            return modals?.Count > 0 ? modals[modals.Count - 1] : app?.MainPage;
        }

        /// <summary>Sends Appearing/Disappearing as a renderer does when pages come into or leave view; true when anything changed.</summary>
        public bool UpdateShown()
        {
            var now = new List<Page>();
            for (var page = TopModalOrMain(); page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
            {
                now.Add(page);
            }
            now.AddRange(Popups());
            var gone = shown.Except(now).Reverse().ToList();
            var come = now.Except(shown).ToList();
            shown.Clear();
            shown.AddRange(now);
            gone.ForEach(page => page.SendDisappearing());
            come.ForEach(page => page.SendAppearing());
            return gone.Count + come.Count > 0;
        }

        /// <summary>Prints the screen afresh: the top popup, else the top modal page, else the main page; runs on the loop.</summary>
        public string Render()
        {
            UpdateShown();
            targets.Clear();
            text = new StringBuilder();
            var page = Popups().LastOrDefault() ?? TopModalOrMain();
            if (page == null)
            {
                Line("", "(no page)");
            }
            else
            {
                syncfusionShown = false;
                Visit(page, "", false);
                if (syncfusionShown && LicenseNotice() != null)
                {
                    Line("", "(" + LicenseNotice() + ")");
                }
            }
            lock (overlays)
            {
                overlays.ForEach(overlay => Line("", (overlay.Alert ? Number(overlay) : "") + overlay.Text));
            }
            return text.ToString();
        }

        bool syncfusionShown;

        void Line(string pad, string line) => text.Append(pad).Append(line).Append('\n');

        string Number(object target)
        {
            targets.Add(target);
            return "[" + targets.Count + "] ";
        }

        // Prints an element and what is under it; quiet (inside a tappable view or row, whose texts are on its line) prints only touchable ones.
        void Visit(Element element, string pad, bool quiet)
        {
            // Only IsVisible hides an element here. One with Opacity 0 or no size is still
            // printed, though nothing of it appears on a real screen.
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            syncfusionShown |= element.GetType().Namespace?.StartsWith("Syncfusion") == true;
            if (element is View tappable && !(element is Button) && Tapper(tappable) != null)
            {
                // An empty tappable view (a frame laid over an icon) is named by its AutomationId, as Android's accessibility reads it.
                var summary = Summary(tappable);
                Line(pad, Number(tappable) + (summary == "" && !string.IsNullOrEmpty(tappable.AutomationId) ? "(" + tappable.AutomationId + ")" : summary) + Off(tappable));
                Children(element, pad + "  ", true);
                return;
            }
            switch (element)
            {
                case NavigationPage nav when nav.CurrentPage != null:
                    if (NavigationPage.GetHasNavigationBar(nav.CurrentPage) && !string.IsNullOrEmpty(nav.CurrentPage.Title))
                    {
                        Line(pad, "title: " + nav.CurrentPage.Title);
                    }
                    Visit(nav.CurrentPage, pad, quiet);
                    return;
                case TabbedPage tabs:
                    Line(pad, "== " + tabs.GetType().Name + " ==");
                    Line(pad, "tabs: " + string.Join("  ", tabs.Children.Select((child, i) => Number(new Tab(tabs, child))
                        + (child == tabs.CurrentPage ? "*" : "") + (string.IsNullOrEmpty(child.Title) ? child.GetType().Name : child.Title) + TabMark(tabs, i))));
                    if (tabs.CurrentPage != null)
                    {
                        Visit(tabs.CurrentPage, pad, quiet);
                    }
                    return;
                case Page page:
                    Line(pad, "== " + page.GetType().Name + " ==");
                    break;
                case Label label:
                    if (!quiet && Words(label) != null)
                    {
                        Line(pad, Words(label));
                    }
                    return;
                case InputView input:
                    var hint = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder;
                    var typed = (input as Entry)?.IsPassword == true ? new string('*', input.Text?.Length ?? 0) : input.Text;
                    // The app's BorderEffect (validation errors) draws a pink border on Android.
                    var marked = input.Effects.Any(e => e.GetType().Name == "BorderEffect") ? " (error border)" : "";
                    Line(pad, Number(input) + "edit: " + typed + (string.IsNullOrEmpty(hint) ? "" : " (" + hint + ")") + marked + Off(input));
                    return;
                case Button button:
                    Line(pad, Number(button) + "<" + button.Text + ">" + Off(button));
                    return;
                case Switch toggle:
                    Line(pad, Number(toggle) + "switch: " + (toggle.IsToggled ? "on" : "off") + Off(toggle));
                    return;
                case Picker picker:
                    Line(pad, Number(picker) + "picker: " + picker.SelectedItem + " (" + picker.Title + ")" + Off(picker));
                    return;
                case DatePicker date:
                    Line(pad, Number(date) + "date: " + date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "d" : date.Format) + Off(date));
                    return;
                case TimePicker time:
                    Line(pad, Number(time) + "time: " + DateTime.Today.Add(time.Time).ToString(string.IsNullOrEmpty(time.Format) ? "t" : time.Format) + Off(time));
                    return;
                case SfPicker wheels when Wheels(wheels) is List<IList> columns:
                    var turned = wheels.SelectedItem as IList;
                    Line(pad, Number(wheels) + "wheels: " + string.Join(" | ", columns.Select((column, i) => turned?.Count > i ? turned[i] : column.Cast<object>().FirstOrDefault())) + Off(wheels));
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning && !quiet)
                    {
                        Line(pad, "(busy)");
                    }
                    return;
                case ListView list:
                    Line(pad, Number(list) + "list:" + (list.IsRefreshing ? " (refreshing)" : "") + Off(list));
                    foreach (var row in Rows(list))
                    {
                        var cell = row.Cell;
                        if (row.Group >= 0 && row.Index == 0)
                        {
                            Line(pad + "  ", "-- " + RowText(list.TemplatedItems[row.Group]) + " --");
                        }
                        var mark = Equals(list.SelectedItem, cell.BindingContext) ? "*" : "";
                        Line(pad + "  ", Number(row) + mark + RowText(cell));
                        if (cell is ViewCell viewCell)
                        {
                            Visit(viewCell.View, pad + "    ", true);
                        }
                    }
                    if (list.Footer is View footer)
                    {
                        Visit(footer, pad + "  ", quiet);
                    }
                    return;
            }
            if (Image(element) is ImageSource source)
            {
                if (!quiet)
                {
                    Line(pad, "(img " + ImageName(source) + ")");
                }
            }
            else if (Prop(element, "ItemsSource") is IEnumerable items && element is View owner)
            {
                Items(owner, items, pad);
            }
            else
            {
                // Children are visited whatever their size, scroll position or clipping, so all
                // the content of a ScrollView is printed. A real screen shows only what lies in
                // view.
                Children(element, pad, quiet);
            }
        }

        void Children(Element element, string pad, bool quiet)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Visit(child, pad, quiet);
            }
        }

        // Other views with an ItemsSource (CollectionView, carousels, other libraries' pickers): each item a numbered row.
        void Items(View owner, IEnumerable items, string pad)
        {
            var template = Prop(owner, "ItemTemplate") as DataTemplate;
            var selected = Prop(owner, "SelectedItem");
            var index = Prop(owner, "SelectedIndex") ?? Prop(owner, "Position");
            var views = itemViews.GetOrCreateValue(owner);
            Line(pad, Number(owner) + "items:" + Off(owner));
            int i = 0;
            foreach (var item in items)
            {
                // A carousel's SfCarouselItem brings its own view (ItemContent).
                View view = Prop(item, "ItemContent") is View own ? views[item] = own : null;
                // A view is built and kept for every item, not only the items in view. Android's
                // CollectionView creates item views only for visible positions and reuses them
                // while scrolling, whereas here templates and bindings run for each item at its
                // first render.
                if (template != null && !views.TryGetValue(item, out view))
                {
                    var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, owner) : template;
                    var content = chosen.CreateContent();
                    view = content as View ?? ((ViewCell)content).View;
                    view.BindingContext = item;
                    view.Parent = owner;
                    views[item] = view;
                }
                var mark = Equals(selected, item) || Equals(index, i) ? "*" : "";
                Line(pad + "  ", Number(new Item(owner, i, item)) + mark + (view == null ? Shown(owner, item) : Summary(view)));
                if (view != null)
                {
                    Visit(view, pad + "    ", true);
                }
                i++;
            }
        }

        static object Prop(object target, string name) => target.GetType().GetProperty(name)?.GetValue(target);

        // An item's text: the property the view names in DisplayMemberPath (SfPicker), else the item itself.
        static string Shown(View owner, object item) => Prop(owner, "DisplayMemberPath") is string path && path != "" && item != null ? Prop(item, path)?.ToString() : item?.ToString();

        // A wheel picker's columns (each item of its ItemsSource a list of rows), or null for a one-column picker.
        static List<IList> Wheels(SfPicker picker)
        {
            var columns = picker.ItemsSource?.Cast<object>().ToList();
            return columns?.Count > 0 && columns.All(column => column is IList) ? columns.Cast<IList>().ToList() : null;
        }

        static ImageSource Image(Element element) => element is Image image ? image.Source : Prop(element, "Source") as ImageSource;

        static string ImageName(ImageSource source) => (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri?.ToString() ?? source?.GetType().Name;

        static string Off(VisualElement element) => Enabled(element) ? "" : " (disabled)";

        // A disabled layout takes its children's touches, as Android's renderers do.
        static bool Enabled(Element element) => element == null || (!(element is VisualElement visual) || visual.IsEnabled) && Enabled(element.Parent);

        static TapGestureRecognizer Tapper(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

        static string Words(Label label)
        {
            var words = label.FormattedText?.ToString() ?? label.Text;
            return string.IsNullOrWhiteSpace(words) ? null : words.Replace("\n", " ").Trim();
        }

        // A list's rows; in a grouped list, the rows of each group (under its header cell).
        static IEnumerable<Row> Rows(ListView list) => Enumerable.Range(0, list.TemplatedItems.Count).SelectMany(i => !list.IsGroupingEnabled
            ? new[] { new Row(list, i, list.TemplatedItems[i]) }
            : ((ITemplatedItemsList<Cell>)list.TemplatedItems).GetGroup(i).Select((cell, index) => new Row(list, index, cell, i)));

        static void TapRow(Row row)
        {
            if (row.Group < 0)
            {
                row.List.NotifyRowTapped(row.Index, row.Cell);
            }
            else
            {
                row.List.NotifyRowTapped(row.Group, row.Index, row.Cell);
            }
        }

        static string RowText(Cell cell) => cell is ViewCell viewCell ? Summary(viewCell.View) : (cell as TextCell)?.Text + " " + (cell as TextCell)?.Detail;

        // The visible texts under a view, else its images: one line for a tappable view or a row.
        static string Summary(View view)
        {
            var words = new List<string>();
            var images = new List<string>();
            void Collect(Element element)
            {
                if (element is VisualElement visual && !visual.IsVisible)
                {
                    return;
                }
                if (element is Label label && Words(label) != null)
                {
                    words.Add(Words(label));
                }
                else if (element is Button button && !string.IsNullOrEmpty(button.Text))
                {
                    words.Add("<" + button.Text + ">");
                }
                else if (Image(element) is ImageSource source)
                {
                    images.Add("(img " + ImageName(source) + ")");
                }
                foreach (var child in ((IElementController)element).LogicalChildren)
                {
                    Collect(child);
                }
            }
            Collect(view);
            return string.Join(" | ", words.Count > 0 ? words : images);
        }

        object Target(int number)
        {
            if (number < 1 || number > targets.Count)
            {
                throw new PhoneException("no element [" + number + "] on the screen");
            }
            var target = targets[number - 1];
            return target is VisualElement visual && !Enabled(visual) ? throw new PhoneException("[" + number + "] is disabled") : target;
        }

        /// <summary>Taps element n as a finger would; runs on the loop.</summary>
        public void Tap(int number)
        {
            switch (Target(number))
            {
                // A real Android tap also raises Pressed and Released around Clicked; here only
                // SendClicked runs, so handlers on a button's Pressed or Released events never
                // fire.
                case Button button:
                    ((IButtonController)button).SendClicked();
                    break;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case Row row:
                    TapRow(row);
                    break;
                case Item item:
                    Select(item.Owner, item.Index, item.Value);
                    break;
                case Tab tab:
                    tab.Tabs.CurrentPage = tab.Page;
                    break;
                case Overlay alert:
                    alert.Dispose();
                    break;
                case View view when Tapper(view) != null:
                    Tapper(view).SendTapped(view);
                    break;
                default:
                    throw new PhoneException("[" + number + "] is not tappable; use type or pick");
            }
        }

        /// <summary>Types text into entry n (replacing its text; null leaves it); with enter, presses the keyboard's return key.</summary>
        public void Type(int number, string value, bool enter)
        {
            var input = Target(number) as InputView ?? throw new PhoneException("[" + number + "] is not an entry");
            if (value != null)
            {
                // The whole text is set in one assignment, so TextChanged fires once with the
                // final value. Typing on an Android keyboard changes the text, and raises
                // TextChanged, once per character.
                input.Text = value;
            }
            if (enter)
            {
                (input as IEntryController)?.SendCompleted();
                (input as IEditorController)?.SendCompleted();
            }
        }

        /// <summary>Pulls list n down as Android's swipe-to-refresh does: only where pull-to-refresh is enabled and its command allows it.</summary>
        public void Refresh(int number)
        {
            var list = Target(number) as ListView ?? throw new PhoneException("[" + number + "] is not a list");
            var controller = (IListViewController)list;
            if (!list.IsPullToRefreshEnabled || !controller.RefreshAllowed)
            {
                throw new PhoneException("[" + number + "] can't be pulled to refresh");
            }
            controller.SendRefreshing();
        }

        /// <summary>Picks a value in picker or list n: by its text, or by its 0-based index.</summary>
        public void Pick(int number, string value)
        {
            switch (Target(number))
            {
                // On Android, tapping a Picker opens a dialog to choose from. Here tap refuses a
                // Picker with no tap gesture, and pick sets SelectedIndex directly, with no dialog
                // shown or dismissed.
                case Picker picker:
                    picker.SelectedIndex = Find(picker.Items, value);
                    break;
                case DatePicker date:
                    date.Date = DateTime.Parse(value);
                    break;
                case TimePicker time:
                    time.Time = DateTime.Parse(value).TimeOfDay;
                    break;
                case SfPicker wheels when Wheels(wheels) is List<IList> columns:
                    var parts = value.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    wheels.Select(parts.Length == columns.Count ? columns.Select((column, i) => Find(column.Cast<object>().Select(row => row?.ToString()).ToList(), parts[i])).ToArray()
                        : throw new PhoneException("give one value per wheel (" + columns.Count + "), e.g. 07:30"));
                    break;
                case ListView list:
                    var rows = Rows(list).ToList();
                    TapRow(rows[Find(rows.Select(row => RowText(row.Cell)).ToList(), value)]);
                    break;
                case View owner when Prop(owner, "ItemsSource") is IEnumerable items:
                    var all = items.Cast<object>().ToList();
                    var views = itemViews.GetOrCreateValue(owner);
                    var chosen = Find(all.Select(item => views.TryGetValue(item, out var view) ? Summary(view) : Shown(owner, item)).ToList(), value);
                    Select(owner, chosen, all[chosen]);
                    break;
                default:
                    throw new PhoneException("[" + number + "] is not a picker or list");
            }
        }

        static int Find(IList<string> labels, string value)
        {
            var index = labels.IndexOf(labels.FirstOrDefault(label => string.Equals(label, value, StringComparison.OrdinalIgnoreCase)));
            if (index < 0 && int.TryParse(value, out var number) && number >= 0 && number < labels.Count)
            {
                index = number;
            }
            if (index < 0)
            {
                index = labels.IndexOf(labels.FirstOrDefault(label => label != null && label.Contains(value, StringComparison.OrdinalIgnoreCase)));
            }
            return index >= 0 ? index : throw new PhoneException("no choice \"" + value + "\" in: " + string.Join(", ", labels));
        }

        static void Select(View owner, int index, object value)
        {
            var type = owner.GetType();
            if (type.GetProperty("SelectedItem")?.CanWrite == true)
            {
                type.GetProperty("SelectedItem").SetValue(owner, value);
            }
            else
            {
                (type.GetProperty("SelectedIndex") ?? type.GetProperty("Position")).SetValue(owner, index);
            }
        }

        /// <summary>The hardware back key as Android's MainActivity passes it: to the popup library, then to the page on top.</summary>
        public void Back() => PopupBack(() =>
        {
            // When the top page does not handle the key, Android's activity finishes and the app
            // leaves the screen. Here nothing closes; the app keeps running and only a notice is
            // shown.
            if (!TopModalOrMain().SendBackButtonPressed())
            {
                Notice("back at the first page: the app would close");
            }
        });

        /// <summary>Taps outside the popup on top.</summary>
        public void Background() => TapBackground(Popups().LastOrDefault() ?? throw new PhoneException("no popup on the screen"));
    }
}
