// Part of the stand-in host that plays Android (stubs/Host): what the phone shows, as text. It walks the visible
// page's elements in order and writes one line for each thing a person sees (labels, entries, buttons, switches,
// pickers, list rows, images), and keeps what a tap, `hold`, `type`, `pick` or `toggle` can reach. No layout, no drawing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Elronia.Host
{
    /// <summary>One thing on the screen that a tap reaches: the texts it is found by, and what a tap on it does.</summary>
    public sealed class Tappable
    {
        public Tappable(string what, IEnumerable<string> texts, VisualElement element, Action tap)
        {
            What = what;
            Texts = texts.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()).ToList();
            Element = element;
            Tap = tap;
        }

        public string What { get; }
        public List<string> Texts { get; }
        /// <summary>The element that must be enabled for the tap to reach it (null for toolbar items and tabs).</summary>
        public VisualElement Element { get; }
        public Action Tap { get; }
        /// <summary>For `hold` on a list row: its context actions, which the phone then shows as a menu.</summary>
        public IList<MenuItem> Menu { get; set; }
    }

    /// <summary>The screen as it is now: its text, and what the commands can reach on it (numbered from 1).</summary>
    public sealed class Screen
    {
        const int MaxRows = 100;
        StringBuilder _text = new StringBuilder();
        readonly List<List<string>> _texts = new List<List<string>>();

        public List<Tappable> Tappables { get; } = new List<Tappable>();
        /// <summary>What `hold` reaches: the project's controls that take a long press, and list rows with context actions.</summary>
        public List<Tappable> Holdables { get; } = new List<Tappable>();
        /// <summary>What `type N` reaches: entries, editors and search bars, and a page whose toolbar holds a search field.</summary>
        public List<Element> Entries { get; } = new List<Element>();
        public List<Element> Switches { get; } = new List<Element>();
        /// <summary>Pickers and lists, for `pick N ROW`: each with its rows' texts and what choosing a row does.</summary>
        public List<(string What, List<string> Rows, Action<int> Pick)> Lists { get; } = new List<(string, List<string>, Action<int>)>();

        public string Text => _text.ToString();

        /// <summary>Reads the screen whose pages are `chain` (from the shown root down to the page in front).</summary>
        public static Screen Read(IReadOnlyList<Page> chain)
        {
            var s = new Screen();
            if (chain.Count == 0)
            {
                s.Line("(no page shown)");
                return s;
            }
            var page = chain[chain.Count - 1];
            var bar = NavigationPage.GetHasNavigationBar(page);
            var title = bar ? page.Title : null;
            var subtitle = bar ? page.GetType().GetProperty("Subtitle")?.GetValue(page) as string : null;
            s.Line($"---- {page.GetType().Name}" + (string.IsNullOrEmpty(title) ? "" : $" \"{title}\"") +
                   (string.IsNullOrEmpty(subtitle) ? "" : $" ({subtitle})") + " ----");
            // The project's pages with HasSearchBar get a search field in the toolbar (CustomNavigationPageRenderer).
            if (bar && page.GetType().GetProperty("HasSearchBar")?.GetValue(page) is true)
            {
                s.Entries.Add(page);
                s.Line($"search {s.Entries.Count}: \"{page.GetType().GetProperty("SearchText")?.GetValue(page)}\"");
            }
            var items = chain.SelectMany(p => p.ToolbarItems).Distinct().ToList();
            if (items.Count > 0)
            {
                s.Line("toolbar: " + string.Join(" ", items.Select(i => $"[{ItemText(i)}]" + (i.IsEnabled ? "" : " (disabled)"))));
                foreach (var item in items.Where(i => i.IsEnabled))
                    s.Tappables.Add(new Tappable($"toolbar item [{ItemText(item)}]", new[] { item.Text, SourceName(item.IconImageSource) }, null,
                        () => ((IMenuItemController)item).Activate()));
            }
            foreach (var sp in chain.Where(p => p.GetType().GetProperty("SearchCommand") != null))
            {
                s.Entries.Add(sp);
                s.Line($"search {s.Entries.Count}: \"{sp.GetType().GetProperty("SearchText")?.GetValue(sp)}\"");
            }
            foreach (var md in chain.OfType<MasterDetailPage>())
            {
                s.Line(md.IsPresented ? "menu: open [Close menu]" : "menu: [Menu]" + (md.IsGestureEnabled ? "" : " (disabled)"));
                if (md.IsGestureEnabled || md.IsPresented)
                    s.Tappables.Add(new Tappable("menu", new[] { md.IsPresented ? "Close menu" : "Menu" }, null, () => md.IsPresented = !md.IsPresented));
            }
            if (chain.Any(p => p.IsBusy))
                s.Line("(busy)");
            s.Walk(page);
            foreach (var tabbed in chain.OfType<TabbedPage>())
            {
                var tabs = tabbed.Children.ToList();
                s.Line("tabs: " + string.Join(" | ", tabs.Select(t => TabText(t) + (t == tabbed.CurrentPage ? "*" : ""))));
                foreach (var tab in tabs)
                    s.Tappables.Add(new Tappable($"tab {TabText(tab)}", new[] { TabText(tab) }, null, () => tabbed.CurrentPage = tab));
            }
            return s;
        }

        void Line(string line) => _text.AppendLine(line);

        /// <summary>Texts seen inside the element being walked (for the frame, cell or layout that a tap reaches by them).</summary>
        void Seen(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            foreach (var list in _texts) list.Add(text);
        }

        void Walk(Element element)
        {
            if (element is VisualElement ve && !ve.IsVisible) return;
            var tapGesture = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(g => g.NumberOfTapsRequired == 1);
            var singleTap = SingleTap(element);
            var longPress = LongPress(element);
            var collect = (tapGesture != null || singleTap != null || longPress != null) && !(element is Label) && !(element is Image) ? new List<string>() : null;
            if (collect != null) _texts.Add(collect);
            try
            {
                WalkOne(element, tapGesture != null || singleTap != null);
            }
            finally
            {
                if (collect != null) _texts.Remove(collect);
            }
            var view = element as View;
            var texts = collect ?? Own(element);
            var what = $"{element.GetType().Name} \"{texts.FirstOrDefault(t => !string.IsNullOrWhiteSpace(t))}\"";
            if (tapGesture != null)
                Tappables.Add(new Tappable(what, texts, view, () => tapGesture.SendTapped(view)));
            else if (singleTap != null)
                Tappables.Add(new Tappable(what, texts, view, singleTap));
            if (longPress != null)
                Holdables.Add(new Tappable(what, texts, view, longPress));
        }

        void WalkOne(Element element, bool tappable)
        {
            var mark = tappable ? " (tap)" : "";
            // The account spinner that DropDownListViewRenderer draws; a pick runs the element's Command, a `hold` the row's
            // button as SpinnerAdapter does: ClickAddUser on the row without an account, else ClickExitAccount.
            if (element.GetType().Name == "DropDownListView" && element.GetType().GetProperty("ItemsSource")?.GetValue(element) is System.Collections.IEnumerable dd)
            {
                var items = dd.Cast<object>().ToList();
                var names = items.Select(i => i.GetType().GetProperty("MailName")?.GetValue(i) as string ?? i.ToString()).ToList();
                ICommand Command(string name) => element.GetType().GetProperty(name).GetValue(element) as ICommand;
                Lists.Add(("drop-down", names, k => Command("Command")?.Execute(items[k])));
                Line($"drop-down {Lists.Count}: {names.Count} rows");
                for (var k = 0; k < names.Count; k++)
                {
                    Line($"  [{k}] {names[k]}");
                    var item = items[k];
                    var add = item.GetType().GetProperty("MailBoxUser")?.GetValue(item) == null;
                    Holdables.Add(new Tappable($"the button of drop-down row {k}", new[] { names[k] }, (View)element,
                        () => Command(add ? "ClickAddUser" : "ClickExitAccount")?.Execute(add ? null : item)));
                }
                return;
            }
            switch (element)
            {
                case ContentPage content:
                    if (content.Content != null) Walk(content.Content);
                    return;
                case Label label:
                    var text = LabelText(label);
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        Line($"label \"{text}\"{mark}");
                        Seen(text);
                    }
                    foreach (var span in label.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                    {
                        var spanTap = span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(g => g.NumberOfTapsRequired == 1);
                        if (spanTap != null)
                            Tappables.Add(new Tappable($"link \"{span.Text}\"", new[] { span.Text }, label, () => spanTap.SendTapped(label)));
                    }
                    return;
                case Button button:
                    // A button without text shows its image (ExtendedButton's CustomImage is the name of its drawable).
                    var picture = SourceName(button.ImageSource) ?? button.GetType().GetProperty("CustomImage")?.GetValue(button) as string;
                    var buttonText = string.IsNullOrEmpty(button.Text) ? picture : button.Text;
                    Line($"button [{buttonText}]" + (IsEnabled(button) ? "" : " (disabled)"));
                    Seen(buttonText);
                    Tappables.Add(new Tappable($"button [{buttonText}]", new[] { button.Text, picture }, button, () =>
                    {
                        button.SendPressed();
                        button.SendReleased();
                        button.SendClicked();
                    }));
                    return;
                case ImageButton imageButton:
                    var name = SourceName(imageButton.Source);
                    Line($"image button [{name}]" + (IsEnabled(imageButton) ? "" : " (disabled)"));
                    Tappables.Add(new Tappable($"image button [{name}]", new[] { name }, imageButton, () =>
                    {
                        imageButton.SendPressed();
                        imageButton.SendReleased();
                        imageButton.SendClicked();
                    }));
                    return;
                case InputView input when input is Entry || input is Editor || input is SearchBar:
                    Entries.Add(input);
                    var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder;
                    var value = input is Entry { IsPassword: true } && input.Text != null ? new string('*', input.Text.Length) : input.Text;
                    var kind = input is Editor ? "editor" : input is SearchBar ? "search" : "entry";
                    Line($"{kind} {Entries.Count}" + (string.IsNullOrEmpty(placeholder) ? "" : $" ({placeholder})") + $": \"{value}\"" +
                         (IsEnabled(input) && !input.IsReadOnly ? "" : " (read-only)"));
                    Seen(input.Text);
                    return;
                case Switch toggle:
                    Switches.Add(toggle);
                    Line($"switch {Switches.Count}: " + (toggle.IsToggled ? "on" : "off"));
                    return;
                case CheckBox check:
                    Switches.Add(check);
                    Line($"check box {Switches.Count}: " + (check.IsChecked ? "checked" : "not checked"));
                    return;
                case Picker picker:
                    var rows = picker.Items.ToList();
                    // Choosing a row sets SelectedIndex at once. On Android, a tap on a picker
                    // first opens its dialog of rows, and nothing changes until a row there is
                    // chosen.
                    Lists.Add(($"picker", rows, i => picker.SelectedIndex = i));
                    Line($"picker {Lists.Count}" + (string.IsNullOrEmpty(picker.Title) ? "" : $" ({picker.Title})") + ": " +
                         (picker.SelectedIndex >= 0 && picker.SelectedIndex < rows.Count ? $"\"{rows[picker.SelectedIndex]}\"" : "nothing chosen") +
                         $"; rows: " + Rows(rows));
                    return;
                case ListView list:
                    WalkList(list);
                    return;
                case TableView table:
                    WalkTable(table);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning) Line("(loading)");
                    return;
                case ProgressBar progress:
                    Line($"progress {progress.Progress:P0}");
                    return;
                case WebView web:
                    // Only the source is written and the page is never loaded, so nothing inside
                    // it can be read or reached. Android loads and renders the page.
                    Line("web page: " + (web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource ? "(html)" : ""));
                    return;
                case Xamarin.Forms.GoogleMaps.Map map:
                    var center = map.VisibleRegion?.Center;
                    Line("map" + (center is { } c ? $" at {c.Latitude.ToString(CultureInfo.InvariantCulture)}, {c.Longitude.ToString(CultureInfo.InvariantCulture)}" : "") +
                         (map.Pins.Count > 0 ? "; pins: " + string.Join(" | ", map.Pins.Select(p => p.Label)) : ""));
                    return;
                case Image image:
                    Line($"image {SourceName(image.Source)}{mark}");
                    Seen(SourceName(image.Source));
                    return;
            }
            var type = element.GetType();
            if (type.GetProperty("Source")?.GetValue(element) is ImageSource source)
            {
                Line($"image {SourceName(source)}{mark}");
                Seen(SourceName(source));
                return;
            }
            if (type.GetProperty("IsRunning")?.GetValue(element) is bool running)
            {
                if (running) Line("(loading)");
                return;
            }
            if (type.GetProperty("Checked")?.GetValue(element) is bool on && element is View)
            {
                Switches.Add(element);
                Line($"check box {Switches.Count}: " + (on ? "checked" : "not checked"));
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child);
        }

        void WalkList(ListView list)
        {
            ITemplatedItemsList<Cell> items = list.TemplatedItems;
            var groups = list.IsGroupingEnabled ? Enumerable.Range(0, items.Count).Select(g => items.GetGroup(g)).ToList() : new List<ITemplatedItemsList<Cell>> { items };
            var total = groups.Sum(g => g.Count);
            // A long list shows its first and its last rows (where a chat is scrolled to); the rows between are left out.
            bool Shown(int flat) => total <= MaxRows || flat < MaxRows / 2 || flat >= total - MaxRows / 2;
            var rows = new List<string>();
            var places = new List<(int Group, int Index)>();
            var number = Lists.Count + 1;
            Lists.Add(("list", rows, r => TapRow(list, places[r].Group, places[r].Index, CellAt(list, groups[Math.Max(places[r].Group, 0)], places[r].Index))));
            Line($"list {number}: {total} rows");
            if (list.Header is View headerView) Walk(headerView);
            else if (list.Header != null) Line($"  header \"{list.Header}\"");
            for (var g = 0; g < groups.Count; g++)
            {
                var group = groups[g];
                if (list.IsGroupingEnabled && group.HeaderContent != null) Line($"  group: {ReadCell(group.HeaderContent).Row}");
                for (var i = 0; i < group.Count; i++)
                {
                    var (groupIndex, index, flat) = (list.IsGroupingEnabled ? g : -1, i, rows.Count);
                    places.Add((groupIndex, index));
                    if (!Shown(flat))
                    {
                        // With MaxRows 100 and 300 rows, rows 0 to 49 and 250 to 299 are written,
                        // and one "... (200 rows)" line marks where the gap starts. Android shows
                        // only the rows scrolled into view. Left-out rows still take a null place
                        // in rows, so `pick` numbers keep matching the flat index.
                        if (Shown(flat - 1)) Line($"  ... ({total - MaxRows} rows)");
                        rows.Add(null);
                        continue;
                    }
                    var cell = CellAt(list, group, i);
                    var (row, texts) = ReadCell(cell);
                    rows.Add(row);
                    Line($"  [{flat}] {row}" + (cell.BindingContext != null && Equals(cell.BindingContext, list.SelectedItem) ? " (selected)" : ""));
                    if (cell.IsEnabled)
                        Tappables.Add(new Tappable($"row {flat} of list {number}", texts, list, () => TapRow(list, groupIndex, index, cell)));
                    if (cell.IsEnabled && cell.ContextActions.Count > 0)
                        Holdables.Add(new Tappable($"row {flat} of list {number}", texts, list, null) { Menu = cell.ContextActions });
                }
            }
            DropCells(list, groups.SelectMany(g => Enumerable.Range(0, g.Count).Select(i => g.ListProxy[i])));
            if (list.Footer is View footerView) Walk(footerView);
            else if (list.Footer != null) Line($"  footer \"{list.Footer}\"");
        }

        /// <summary>The cells of the lists that recycle their cells (RecycleElement), one for each item: Forms makes a new cell
        /// each time such a row is asked for, and Android's adapter keeps the row's cell while the row is in the list.</summary>
        static readonly ConditionalWeakTable<ListView, Dictionary<object, Cell>> RowCells = new ConditionalWeakTable<ListView, Dictionary<object, Cell>>();

        static Cell CellAt(ListView list, ITemplatedItemsList<Cell> group, int index)
        {
            var item = group.ListProxy[index];
            if (list.CachingStrategy != ListViewCachingStrategy.RecycleElement || item == null) return group[index];
            var cells = RowCells.GetValue(list, _ => new Dictionary<object, Cell>(ReferenceEqualityComparer.Instance));
            if (!cells.TryGetValue(item, out var cell)) cells[item] = cell = group[index];
            return cell;
        }

        /// <summary>Drops the cells of the items that left the list, unbound so that they no longer act on their item.</summary>
        static void DropCells(ListView list, IEnumerable<object> items)
        {
            if (!RowCells.TryGetValue(list, out var cells)) return;
            var present = new HashSet<object>(items.Where(i => i != null), ReferenceEqualityComparer.Instance);
            foreach (var item in cells.Keys.Where(i => !present.Contains(i)).ToList())
            {
                cells[item].BindingContext = null;
                cells.Remove(item);
            }
        }

        static void TapRow(ListView list, int group, int index, Cell cell)
        {
            if (group < 0) list.NotifyRowTapped(index, cell);
            else list.NotifyRowTapped(group, index, cell);
        }

        void WalkTable(TableView table)
        {
            var model = ((ITableViewController)table).Model;
            var rows = new List<string>();
            Line("table:");
            for (var s = 0; s < model.GetSectionCount(); s++)
            {
                var title = model.GetSectionTitle(s);
                if (!string.IsNullOrEmpty(title)) Line($"  section \"{title}\"");
                for (var r = 0; r < model.GetRowCount(s); r++)
                {
                    var cell = model.GetCell(s, r);
                    var (row, texts) = ReadCell(cell);
                    rows.Add(row);
                    Line($"  {row}");
                    var (section, index) = (s, r);
                    if (cell.IsEnabled)
                        Tappables.Add(new Tappable($"table row \"{row}\"", texts, table, () => model.RowSelected(section, index)));
                }
            }
        }

        /// <summary>A cell as its row shows it, and the texts a tap finds it by; what is inside its view joins the screen.</summary>
        (string Row, List<string> Texts) ReadCell(Cell cell)
        {
            switch (cell)
            {
                case TextCell text:
                    var texts = new List<string> { text.Text, text.Detail, SourceName((cell as ImageCell)?.ImageSource) }.Where(t => !string.IsNullOrEmpty(t)).ToList();
                    return (string.Join(" | ", texts), texts);
                case SwitchCell switchCell:
                    Switches.Add(switchCell);
                    return ($"{switchCell.Text} | switch {Switches.Count}: " + (switchCell.On ? "on" : "off"), new List<string> { switchCell.Text });
                case EntryCell entryCell:
                    return ($"{entryCell.Label} | \"{entryCell.Text}\"", new List<string> { entryCell.Label });
                case ViewCell viewCell when viewCell.View != null:
                    var saved = _text;
                    var seen = new List<string>();
                    _text = new StringBuilder();
                    _texts.Add(seen);
                    try
                    {
                        Walk(viewCell.View);
                        var lines = _text.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => Short(l.TrimEnd('\r')));
                        return (string.Join(" | ", lines), seen);
                    }
                    finally
                    {
                        _texts.Remove(seen);
                        _text = saved;
                    }
            }
            return ("", new List<string>());
        }

        /// <summary>A label's line inside a row is just its text.</summary>
        static string Short(string line)
        {
            if (!line.StartsWith("label \"")) return line;
            var end = line.LastIndexOf('"');
            return end > 6 ? line.Substring(7, end - 7) + line.Substring(end + 1) : line;
        }

        /// <summary>The single-tap event of the project's own controls (ExtendedLabel, ExtendedFrame, the images...), raised as
        /// their Android renderers raise it; null when the control has none, ignores custom events, or nobody listens.</summary>
        static Action SingleTap(Element element)
        {
            var type = element.GetType();
            var raise = type.GetMethod("OnSingleTap", BindingFlags.Public | BindingFlags.Instance);
            if (raise == null || type.GetProperty("IgnoreCustomEvents")?.GetValue(element) is true) return null;
            FieldInfo handlers = null;
            for (var t = type; t != null && handlers == null; t = t.BaseType)
                handlers = t.GetField("SingleTap", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (handlers?.GetValue(element) == null) return null;
            var parameters = raise.GetParameters();
            if (parameters.Length == 0) return () => raise.Invoke(element, null);
            if (parameters.Length == 1 && parameters[0].ParameterType == typeof(Point)) return () => raise.Invoke(element, new object[] { new Point(0, 0) });
            return null;
        }

        /// <summary>The long press of the project's own controls, raised as their Android renderers raise it: OnLongPress
        /// (ExtendedFrame, ExtendedLabel, ExtendedCachedImage...), or OnLongPressStart then OnLongPressEnd (ExtendedButton);
        /// null when the control has none, ignores custom events, or nobody listens.</summary>
        static Action LongPress(Element element)
        {
            var type = element.GetType();
            if (type.GetProperty("IgnoreCustomEvents")?.GetValue(element) is true) return null;
            var raise = type.GetMethod("OnLongPress", BindingFlags.Public | BindingFlags.Instance, new[] { typeof(Point) });
            if (raise != null && Listened(element, "LongPress"))
                return () => raise.Invoke(element, new object[] { new Point(0, 0) });
            var start = type.GetMethod("OnLongPressStart", BindingFlags.Public | BindingFlags.Instance, new[] { typeof(Point) });
            var end = type.GetMethod("OnLongPressEnd", BindingFlags.Public | BindingFlags.Instance, new[] { typeof(Point) });
            if (start != null && end != null && (Listened(element, "LongPressStart") || Listened(element, "LongPressEnd")))
                return () =>
                {
                    start.Invoke(element, new object[] { new Point(0, 0) });
                    end.Invoke(element, new object[] { new Point(0, 0) });
                };
            return null;
        }

        static bool Listened(Element element, string eventName)
        {
            for (var t = element.GetType(); t != null; t = t.BaseType)
            {
                var handlers = t.GetField(eventName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (handlers != null) return handlers.GetValue(element) != null;
            }
            return false;
        }

        static List<string> Own(Element element) =>
            new List<string> { element is Label label ? LabelText(label) : SourceName(element.GetType().GetProperty("Source")?.GetValue(element) as ImageSource) };

        static bool IsEnabled(VisualElement element)
        {
            for (Element e = element; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsEnabled) return false;
            return true;
        }

        public static bool IsReachable(Tappable target) => target.Element == null || IsEnabled(target.Element);

        static string Rows(List<string> rows) =>
            string.Join(" | ", rows.Take(12).Select((r, i) => $"[{i}] {r}")) + (rows.Count > 12 ? $" ... ({rows.Count} rows)" : "");

        static string LabelText(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        static string ItemText(ToolbarItem item) => string.IsNullOrEmpty(item.Text) ? SourceName(item.IconImageSource) : item.Text;

        static string TabText(Page tab) => !string.IsNullOrEmpty(tab.Title) ? tab.Title
            : SourceName(tab.IconImageSource) ?? ((tab as NavigationPage)?.CurrentPage?.Title) ?? tab.GetType().Name;

        public static string SourceName(ImageSource source) => source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            FontImageSource font => font.Glyph,
            null => null,
            _ => "(" + source.GetType().Name + ")",
        };
    }
}
