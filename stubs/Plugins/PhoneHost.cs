// Stands in for the phone itself: the one hook through which the plug-in stand-ins of stubs/Plugins hand the phone's
// work (a dialog to answer, a file to pick, a photo to take, a code to scan, a permission to grant, the GPS position)
// to the host program that plays the phone (stubs/Host), or to a test when no host is attached.
//
// For the host writer:
//   Requests: questions the phone puts to its user. Each waits until it is answered; nothing answers by itself.
//     PhoneHost.Open              the open requests, oldest first (print them with the screen)
//     PhoneHost.Opened            event, raised when a request opens (from whatever thread opened it)
//     PhoneHost.Answer(text)      answers the newest open request that takes `text` (one of its Choices, matched
//                                 without case or outer spaces, or any text when it has no Choices); false when none takes it
//     Request.Kind / Title / Choices   e.g. "action sheet" (Choices: the options, then the cancel option),
//                                 "permission" (Title: Camera, Photos, Storage, Location, Contacts, Microphone;
//                                 Choices: allow, deny), "take photo", "pick photo", "pick video", "pick file"
//                                 (no Choices: answer with a file path), "scan" (no Choices: answer with the code's text)
//     Request.Answer(text) / Request.Cancel()   answers one request; Cancel is the user backing out (answer null)
//     PhoneHost.Ask(kind, title, choices)       opens a request and returns it; `await` it for the answer (the host
//                                 may route Forms' own alerts through it too, so that one list holds all that is open)
//     The scanner page (ZXingScannerPage) opens its "scan" request when it appears and cancels it when it disappears,
//     so the host raises Appearing/Disappearing on the pages it shows, as Android does.
//   Notices: what the phone shows without asking.
//     PhoneHost.Notified          event (kind, text): "toast", "url" (a page opened in the browser), "vibrate",
//                                 "settings" (the app's settings screen opened), "loading" (text, or null when hidden)
//     PhoneHost.Loading           the text of the loading indicator now shown, or null
//   Permissions: PhoneHost.Permission(name) is true/false once granted/refused, null before the first request;
//     PhoneHost.SetPermission(name, granted) changes it as the settings screen would. As a phone does, the answers outlast
//     a restart: they are kept in permissions.json in the app's data folder (beside settings.json). RequestPermission(name) opens a
//     "permission" request unless it is granted already, and keeps the answer.
//   Maps: a shown Xamarin.Forms.GoogleMaps.Map keeps VisibleRegion and Pins; Map.SendMapClicked/SendMapLongClicked(p)
//     report a tap on it.
//   Position: PhoneHost.Location (latitude, longitude) is the GPS fix, null while there is none; setting it raises
//     PhoneHost.LocationChanged, which the geolocator passes on to its listeners.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;

namespace Elronia.Stubs
{
    public static class PhoneHost
    {
        public sealed class Request
        {
            readonly TaskCompletionSource<string> _answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

            internal Request(string kind, string title, IReadOnlyList<string> choices)
            {
                Kind = kind;
                Title = title;
                Choices = choices;
            }

            public string Kind { get; }
            public string Title { get; }
            public IReadOnlyList<string> Choices { get; }
            public TaskAwaiter<string> GetAwaiter() => _answer.Task.GetAwaiter();

            /// <summary>Answers with one of the choices (or any text when there are none); false when it does not take the text.</summary>
            public bool Answer(string text)
            {
                if (text == null)
                    return Close(null);
                if (Choices.Count == 0)
                    return Close(text);
                var choice = Choices.FirstOrDefault(c => string.Equals(c.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase));
                return choice != null && Close(choice);
            }

            public bool Cancel() => Close(null);

            bool Close(string answer)
            {
                lock (_open)
                {
                    if (!_open.Remove(this))
                        return false;
                }
                _answer.SetResult(answer);
                return true;
            }

            public override string ToString() =>
                $"[{Kind}] {Title}" + (Choices.Count > 0 ? ": " + string.Join(" | ", Choices) : "");
        }

        static readonly List<Request> _open = new List<Request>();
        static readonly object _permissions = new object();
        static (double Latitude, double Longitude)? _location;
        static string _loading;

        public static event Action<Request> Opened;
        public static event Action<string, string> Notified;
        public static event Action LocationChanged;

        public static IReadOnlyList<Request> Open
        {
            get { lock (_open) return _open.ToList(); }
        }

        public static Request Ask(string kind, string title, IEnumerable<string> choices)
        {
            var request = new Request(kind, title, (choices ?? Enumerable.Empty<string>()).ToList());
            lock (_open)
                _open.Add(request);
            Opened?.Invoke(request);
            return request;
        }

        public static bool Answer(string text)
        {
            foreach (var request in Open.AsEnumerable().Reverse())
            {
                if (request.Answer(text))
                    return true;
            }
            return false;
        }

        public static void Notify(string kind, string text) => Notified?.Invoke(kind, text);

        public static string Loading
        {
            get => _loading;
            set
            {
                _loading = value;
                Notify("loading", value);
            }
        }

        static string PermissionsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "permissions.json");

        static Dictionary<string, bool> ReadPermissions() =>
            new Dictionary<string, bool>(File.Exists(PermissionsPath)
                ? JsonSerializer.Deserialize<Dictionary<string, bool>>(File.ReadAllText(PermissionsPath))
                : new Dictionary<string, bool>(), StringComparer.OrdinalIgnoreCase);

        public static bool? Permission(string name)
        {
            lock (_permissions)
                return ReadPermissions().TryGetValue(name, out var granted) ? granted : (bool?)null;
        }

        public static void SetPermission(string name, bool granted)
        {
            lock (_permissions)
            {
                var permissions = ReadPermissions();
                permissions[name] = granted;
                File.WriteAllText(PermissionsPath, JsonSerializer.Serialize(permissions));
            }
        }

        /// <summary>True at once when granted; else asks the user, and keeps the answer.</summary>
        public static async Task<bool> RequestPermission(string name)
        {
            if (Permission(name) == true)
                return true;
            var granted = await Ask("permission", name, new[] { "allow", "deny" }) == "allow";
            SetPermission(name, granted);
            return granted;
        }

        public static (double Latitude, double Longitude)? Location
        {
            get => _location;
            set
            {
                _location = value;
                LocationChanged?.Invoke();
            }
        }
    }
}
