// Part of the stand-in host that plays Android (stubs/Host): the phone. It keeps the app's data in one folder, starts
// the app's real MainActivity (the launcher activity, found as Android finds it) on the UI thread and runs its
// lifecycle as Android does, shows each page that comes to the front (platform-enabled, Appearing/Disappearing),
// puts Forms' own alerts, action sheets and prompts into the one list of open requests (Elronia.Stubs.PhoneHost),
// and carries out the user's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Elronia.Stubs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Application = Xamarin.Forms.Application;

namespace Elronia.Host
{
    public sealed class AndroidHost
    {
        /// <summary>The request kinds that cover the screen until answered (a dialog, or another app such as the picker).</summary>
        static readonly string[] NotCovering = { "scan", "record audio" };

        readonly UiThread _ui;
        readonly List<string> _notices = new List<string>();
        List<Page> _shown = new List<Page>();
        InputView _focused;
        /// <summary>The context actions of the list row held last, shown until one is tapped or the menu is closed.</summary>
        List<MenuItem> _menu;
        bool _syncing;
        bool _inFront;
        Activity _activity;

        AndroidHost(string dataDirectory, UiThread ui)
        {
            DataDirectory = dataDirectory;
            _ui = ui;
        }

        /// <summary>The folder that holds all the app's data (database, settings, log, downloads): one folder, one phone.</summary>
        public string DataDirectory { get; }

        /// <summary>True once the app has finished its activity (Android would end it).</summary>
        public bool IsFinished => _ui.Invoke(() => _activity.IsFinishing);

        /// <summary>The page in front, or null while the app shows none.</summary>
        public Page FrontPage => _ui.Invoke(() => Chain().LastOrDefault());

        public static string DefaultDataDirectory =>
            Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Path.GetTempPath(), ".elronia");

        /// <summary>Makes `dataDirectory` the app's data folder, fills the phone book from its contacts.txt, starts the UI
        /// thread, launches MainActivity (OnCreate, then OnResume) and waits until the app is quiet.</summary>
        public static AndroidHost Start(string dataDirectory)
        {
            dataDirectory = Path.GetFullPath(dataDirectory);
            Directory.CreateDirectory(dataDirectory);
            // The phone book: one contact a line, its name, then each of its phone numbers and e-mail addresses (those
            // with an @) after a ';', e.g. "Anna Lee; +852 6123 4567; anna@corp-mail.example".
            var book = Path.Combine(dataDirectory, "contacts.txt");
            foreach (var line in File.Exists(book) ? File.ReadAllLines(book) : new string[0])
            {
                var fields = line.Split(';').Select(f => f.Trim()).Where(f => f.Length > 0).ToList();
                if (fields.Count > 0)
                    Android.Phone.Contacts.Add((fields[0], fields.Skip(1).Where(f => !f.Contains('@')).ToArray(),
                        fields.Skip(1).Where(f => f.Contains('@')).ToArray()));
            }
            // The app keeps its files in Environment.SpecialFolder.Personal, which .NET on Linux takes from XDG_DOCUMENTS_DIR
            // (the folder must exist); the stand-ins use the same folder.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", dataDirectory);
            var host = new AndroidHost(dataDirectory, new UiThread());
            PhoneHost.Notified += host.OnNotified;
            host._ui.AfterEach = host.Sync;
            host._ui.Send(_ => host.Launch(), null);
            // The app sets its first page when its start-up work is done; until then the phone shows the launch screen.
            var end = DateTime.UtcNow.AddSeconds(30);
            do host.Settle();
            while (host.FrontPage == null && DateTime.UtcNow < end);
            host._ui.Send(_ => Firebase.FirebaseApp.InitializeApp(host._activity), null); // Play services: the token, the pushes
            return host;
        }

        void Launch()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, OnActionSheet);
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, OnPrompt);
            _activity = (Activity)Activator.CreateInstance(LauncherActivity());
            _activity.PerformCreate(null);
            _activity.PerformResume();
            _inFront = true;
        }

        /// <summary>The activity leaves the front (OnPause: the app's OnSleep) or comes back to it (OnResume).</summary>
        string SetInFront(bool inFront)
        {
            if (_inFront == inFront) return inFront ? "the app is in front already" : "the app is in the background already";
            _inFront = inFront;
            if (inFront) _activity.PerformResume();
            else _activity.PerformPause();
            return inFront ? "the app is in front" : "the app is in the background";
        }

        /// <summary>The activity that Android launches: the one of the app's Android code marked MainLauncher (MainActivity).</summary>
        static Type LauncherActivity()
        {
            Type[] types;
            try { types = Assembly.Load(new AssemblyName("ElroniaDroid")).GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("ElroniaDroid has no launcher activity (MainActivity is not built yet)");
        }

        async void OnAlert(Page page, AlertArguments args)
        {
            var choices = new[] { args.Accept, args.Cancel }.Where(c => !string.IsNullOrEmpty(c));
            var answer = await PhoneHost.Ask("alert", Join(args.Title, args.Message), choices);
            args.SetResult(answer != null && answer == args.Accept);
        }

        async void OnActionSheet(Page page, ActionSheetArguments args)
        {
            var choices = (args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Destruction, args.Cancel }).Where(c => !string.IsNullOrEmpty(c));
            args.SetResult(await PhoneHost.Ask("action sheet", args.Title, choices));
        }

        async void OnPrompt(Page page, PromptArguments args)
        {
            var text = await PhoneHost.Ask("prompt", Join(args.Title, args.Message) + (string.IsNullOrEmpty(args.InitialValue) ? "" : $" [{args.InitialValue}]"), null);
            args.SetResult(text);
        }

        static string Join(string title, string message) =>
            string.IsNullOrEmpty(title) ? message : string.IsNullOrEmpty(message) ? title : title + " - " + message;

        void OnNotified(string kind, string text)
        {
            // The loading indicator is shown with the screen while it is up.
            if (kind == "loading") return;
            lock (_notices)
                _notices.Add($"{kind}: {text}");
        }

        /// <summary>The pages in front: the top modal page or the main page, then each container's current page.</summary>
        static List<Page> Chain()
        {
            var chain = new List<Page>();
            var main = Application.Current?.MainPage;
            if (main == null) return chain;
            var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                page = (page as IPageContainer<Page>)?.CurrentPage ?? (page is MasterDetailPage md ? (md.IsPresented ? md.Master : md.Detail) : null);
            }
            return chain;
        }

        /// <summary>After each piece of UI work: every page the app holds is platform-enabled (else its DisplayAlert waits
        /// forever), and the pages that left the front get Disappearing, the ones that came to it Appearing.</summary>
        void Sync()
        {
            if (_syncing || Application.Current?.MainPage == null) return;
            _syncing = true;
            try
            {
                for (var round = 0; round < 10; round++)
                {
                    var main = Application.Current.MainPage;
                    foreach (var page in new[] { main }.Concat(main.Navigation.ModalStack))
                        Enable(page);
                    var chain = Chain();
                    // As on Android, a master-detail page's master is on the window with it (in the drawer, open or closed).
                    chain = chain.Concat(chain.OfType<MasterDetailPage>().Select(md => md.Master)).Where(p => p != null).Distinct().ToList();
                    if (chain.SequenceEqual(_shown)) return;
                    var gone = _shown.Where(p => !chain.Contains(p)).Reverse().ToList();
                    var come = chain.Where(p => !_shown.Contains(p)).ToList();
                    _shown = chain;
                    foreach (var page in gone) page.SendDisappearing();
                    foreach (var page in come) page.SendAppearing();
                }
            }
            finally
            {
                _syncing = false;
            }
        }

        static void Enable(Page page)
        {
            if (!page.IsPlatformEnabled) page.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
                Enable(child);
        }

        /// <summary>Waits until the app has been quiet a moment (its answers from the servers come in the meantime).</summary>
        public void Settle() => _ui.WaitIdle(TimeSpan.FromMilliseconds(400), TimeSpan.FromSeconds(10));

        /// <summary>The screen as text: the page in front with what is on it, the open requests, and the notices since the
        /// last time the screen was shown.</summary>
        public string Show()
        {
            var text = new StringBuilder(_ui.Invoke(() => (_inFront ? "" : "(the app is in the background)\n") + Current().Text));
            if (_menu != null)
                text.AppendLine("menu: " + string.Join(" ", _menu.Select(m => $"[{m.Text}]")));
            foreach (var request in PhoneHost.Open)
                text.AppendLine("dialog " + request);
            if (PhoneHost.Loading != null)
                text.AppendLine("loading indicator" + (PhoneHost.Loading.Length > 0 ? ": " + PhoneHost.Loading : ""));
            lock (_notices)
            {
                foreach (var notice in _notices) text.AppendLine("notice " + notice);
                _notices.Clear();
            }
            return text.ToString();
        }

        /// <summary>Carries out one command line; returns what it did (or why it did nothing). The screen is not included.</summary>
        public string Run(string line)
        {
            line = line.Trim();
            var space = line.IndexOf(' ');
            var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string result;
            switch (command)
            {
                case "tap": result = _ui.Invoke(() => Tap(rest)); break;
                case "hold": result = _ui.Invoke(() => Hold(rest)); break;
                case "type": result = WithNumber(rest, (n, text) => _ui.Invoke(() => TypeInto(n, text))); break;
                case "pick": result = WithNumber(rest, (n, row) => _ui.Invoke(() => Pick(n, row))); break;
                case "toggle": result = WithNumber(rest, (n, _) => _ui.Invoke(() => Toggle(n))); break;
                case "back": result = _ui.Invoke(Back); break;
                case "answer":
                    result = PhoneHost.Answer(rest) ? $"answered \"{rest}\"" : $"no open request takes \"{rest}\"";
                    break;
                case "scan":
                    var scan = PhoneHost.Open.LastOrDefault(r => r.Kind == "scan");
                    result = scan == null ? "no scanner is open" : scan.Answer(rest) ? $"scanned \"{rest}\"" : "the scanner did not take it";
                    break;
                case "gps":
                    var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) &&
                        double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
                    {
                        _ui.Send(_ => PhoneHost.Location = (lat, lng), null);
                        result = $"position {lat.ToString(CultureInfo.InvariantCulture)}, {lng.ToString(CultureInfo.InvariantCulture)}";
                    }
                    else result = "usage: gps LAT LNG";
                    break;
                case "sleep": result = _ui.Invoke(() => SetInFront(false)); break;
                case "resume": result = _ui.Invoke(() => SetInFront(true)); break;
                case "wait":
                    if (double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) && seconds >= 0)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(seconds));
                        result = $"waited {rest} s";
                    }
                    else result = "usage: wait SECONDS";
                    break;
                case "show": result = null; break;
                case "quit":
                    _ui.Send(_ => SetInFront(false), null);
                    result = "quit";
                    break;
                default:
                    result = "commands: tap TEXT, hold TEXT, type N TEXT, pick N ROW, toggle N, back, answer TEXT, sleep, resume, wait SECONDS, show, quit, gps LAT LNG, scan TEXT";
                    break;
            }
            Settle();
            return result;
        }

        static string WithNumber(string rest, Func<int, string, string> run)
        {
            var space = rest.IndexOf(' ');
            var first = space < 0 ? rest : rest.Substring(0, space);
            return int.TryParse(first, out var n) ? run(n, space < 0 ? "" : rest.Substring(space + 1)) : "give the number shown on the screen first";
        }

        /// <summary>What is on the screen now (read afresh, so the numbers are the ones just shown when nothing changed).</summary>
        Screen Current()
        {
            Sync();
            return Screen.Read(Chain());
        }

        string Covered()
        {
            if (!_inFront) return "the app is in the background: resume first";
            var request = PhoneHost.Open.LastOrDefault(r => !NotCovering.Contains(r.Kind));
            return request == null ? null : $"the {request.Kind} is open: answer it first (or back)";
        }

        string Tap(string text)
        {
            if (Covered() is string covered) return covered;
            if (text.Length == 0) return "tap what?";
            // An open row menu: a tap chooses one of its actions, or closes it and reaches the screen.
            var menu = _menu;
            _menu = null;
            var action = menu?.FirstOrDefault(m => string.Equals(m.Text, text, StringComparison.OrdinalIgnoreCase));
            if (action != null)
            {
                ((IMenuItemController)action).Activate();
                return $"tapped menu item [{action.Text}]";
            }
            var target = Find(Current().Tappables, text);
            if (target == null) return $"nothing to tap called \"{text}\"";
            if (!Screen.IsReachable(target)) return $"{target.What} is disabled";
            target.Tap();
            return $"tapped {target.What}";
        }

        static Tappable Find(List<Tappable> targets, string text) =>
            targets.FirstOrDefault(t => t.Texts.Any(x => string.Equals(x, text, StringComparison.OrdinalIgnoreCase)))
            ?? targets.FirstOrDefault(t => t.Texts.Any(x => x.Contains(text, StringComparison.OrdinalIgnoreCase)));

        /// <summary>A long press: the project's control found by `text` raises its long-press event as its Android renderer
        /// does; a list row with context actions shows them as a menu, whose actions `tap` then chooses.</summary>
        string Hold(string text)
        {
            if (Covered() is string covered) return covered;
            if (text.Length == 0) return "hold what?";
            _menu = null;
            var target = Find(Current().Holdables, text);
            if (target == null) return $"nothing to hold called \"{text}\"";
            if (!Screen.IsReachable(target)) return $"{target.What} is disabled";
            if (target.Menu != null)
            {
                _menu = target.Menu.ToList();
                return $"held {target.What}: its menu is open";
            }
            target.Tap();
            return $"held {target.What}";
        }

        string TypeInto(int n, string text)
        {
            if (Covered() is string covered) return covered;
            var entries = Current().Entries;
            if (n < 1 || n > entries.Count) return $"there is no entry {n}";
            if (entries[n - 1] is Page page)
            {
                // The toolbar's search field: its text changes go to the page as the renderer sends them.
                if (page.GetType().GetProperty("SearchCommand")?.GetValue(page) is System.Windows.Input.ICommand search)
                {
                    page.GetType().GetProperty("SearchText").SetValue(page, text);
                    search.Execute(text.Replace(" ", "").Trim());
                    return "typed into the search field";
                }
                var old = page.GetType().GetProperty("SearchText")?.GetValue(page) as string;
                page.GetType().GetMethod("OnSearchBarTextChanged")?.Invoke(page, new object[] { new TextChangedEventArgs(old, text) });
                return $"typed into the search field";
            }
            var entry = (InputView)entries[n - 1];
            if (!entry.IsEnabled || entry.IsReadOnly) return $"entry {n} is read-only";
            if (_focused != entry)
            {
                if (_focused != null) ((IVisualElementController)_focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                _focused = entry;
                ((IVisualElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            }
            // As the phone's keyboard does: at most MaxLength characters, then the text-changed and completed events.
            entry.Text = text.Length > entry.MaxLength ? text.Substring(0, entry.MaxLength) : text;
            switch (entry)
            {
                case Entry e: e.SendCompleted(); break;
                case Editor e: e.SendCompleted(); break;
                case SearchBar e: e.OnSearchButtonPressed(); break;
            }
            // The project's entries announce completion through their own InvokeCompleted (hiding Entry.Completed).
            entry.GetType().GetMethod("InvokeCompleted", Type.EmptyTypes)?.Invoke(entry, null);
            return $"typed into entry {n}";
        }

        string Pick(int n, string row)
        {
            if (Covered() is string covered) return covered;
            var lists = Current().Lists;
            if (n < 1 || n > lists.Count) return $"there is no picker or list {n}";
            var (what, rows, pick) = lists[n - 1];
            var index = int.TryParse(row, out var i) ? i : rows.FindIndex(r => string.Equals(r, row.Trim(), StringComparison.OrdinalIgnoreCase));
            if (index < 0) index = rows.FindIndex(r => r != null && r.Contains(row.Trim(), StringComparison.OrdinalIgnoreCase));
            if (index < 0 || index >= rows.Count) return $"{what} {n} has no row \"{row}\"";
            pick(index);
            return $"picked row {index} of {what} {n}" + (rows[index] == null ? "" : $": {rows[index]}");
        }

        string Toggle(int n)
        {
            if (Covered() is string covered) return covered;
            var switches = Current().Switches;
            if (n < 1 || n > switches.Count) return $"there is no switch {n}";
            if (switches[n - 1] is VisualElement { IsEnabled: false }) return $"switch {n} is disabled";
            switch (switches[n - 1])
            {
                case Switch s: s.IsToggled = !s.IsToggled; break;
                case CheckBox c: c.IsChecked = !c.IsChecked; break;
                case SwitchCell c: c.On = !c.On; break;
                case var other:
                    var property = other.GetType().GetProperty("Checked");
                    property.SetValue(other, !(bool)property.GetValue(other));
                    break;
            }
            return $"toggled switch {n}";
        }

        /// <summary>The hardware back button: a dialog is cancelled; else the page in front handles it (OnBackButtonPressed) or
        /// is popped; with nothing left to go back to, the app goes to the background as the activity would.</summary>
        string Back()
        {
            if (!_inFront) return "the app is in the background: resume first";
            var request = PhoneHost.Open.LastOrDefault(r => !NotCovering.Contains(r.Kind));
            if (request != null)
            {
                request.Cancel();
                return $"closed the {request.Kind}";
            }
            if (_menu != null)
            {
                _menu = null;
                return "closed the menu";
            }
            var main = Application.Current?.MainPage;
            if (main == null) return "no page is shown";
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) main.Navigation.PopModalAsync();
                return "back";
            }
            if (main.SendBackButtonPressed()) return "back";
            SetInFront(false);
            return "nothing to go back to: the app is in the background (resume brings it back)";
        }
    }
}
