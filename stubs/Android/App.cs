// Stands in for Android (Mono.Android): Android.App, Android.Content, Android.Content.PM, Android.Content.Res,
// Android.OS, Android.Runtime, Android.Util, Android.Database, Android.Net, Android.Provider, Android.Telephony,
// with the members that 001_ElroniaDroid calls. The app's manifest and resources are read from its assembly; the
// phone's own work goes to the host (Android.Phone, Elronia.Stubs.PhoneHost).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content
{
    /// <summary>The app's context: its package, files, resources and the phone's services.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string TelephonyService = "phone";
        public const string ConnectivityService = "connectivity";
        public const string PowerService = "power";
        public const string ClipboardService = "clipboard";

        public virtual Context ApplicationContext => App.Application.Context;

        public virtual PM.PackageManager PackageManager => PM.PackageManager.Instance;

        public virtual string PackageName => PM.PackageManager.Instance.Manifest?.Attribute("package")?.Value;

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Res.AssetManager Assets => Resources.Assets;

        public virtual Res.Resources Resources => Res.Resources.System;

        public virtual Res.Resources.Theme Theme { get; } = new Res.Resources.Theme();

        public virtual Java.IO.File CacheDir
        {
            get
            {
                var dir = Path.Combine(Phone.DataDirectory, "cache");
                Directory.CreateDirectory(dir);
                return new Java.IO.File(dir);
            }
        }

        /// <summary>An activity of the app is created and started (and shown as started); an intent that leaves the
        /// app goes to the phone: a link opens in its browser, a number in its dialler, any other is shown as started.</summary>
        public virtual void StartActivity(Intent intent)
        {
            // Runs OnCreate and OnResume before returning and never throws
            // ActivityNotFoundException. Android starts the activity later on its main thread and
            // throws when nothing handles the intent.
            if (intent.Component != null && typeof(App.Activity).IsAssignableFrom(intent.Component))
            {
                Phone.Notify("activity", intent.Component.Name);
                var activity = (App.Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                activity.PerformCreate(null);
                activity.PerformResume();
                return;
            }
            var uri = intent.Data?.ToString();
            if (intent.Action == Intent.ActionView && uri != null && (uri.StartsWith("http:") || uri.StartsWith("https:")))
                Phone.Notify("url", uri);
            else if (intent.Action == Intent.ActionDial) Phone.Notify("dial", uri?.Substring(uri.IndexOf(':') + 1));
            else Phone.Notify("activity", intent.ToString());
        }

        /// <summary>Delivers a broadcast to the receivers of the app that the manifest names for its action.</summary>
        public virtual void SendBroadcast(Intent intent) => BroadcastReceiver.Deliver(this, intent);

        public virtual object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService: return new Views.LayoutInflater(this);
                case TelephonyService: return new Telephony.TelephonyManager();
                case ConnectivityService: return new Net.ConnectivityManager();
                case PowerService: return new OS.PowerManager();
                case ClipboardService: return ClipboardManager.Instance;
                default: return null;
            }
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";

        public Intent() { }

        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action) { Action = action; }

        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }

        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; }

        /// <summary>The activity, service or receiver class that an explicit intent names.</summary>
        public Type Component { get; }

        public Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public List<string> Categories { get; } = new List<string>();

        public ClipData ClipData { get; set; }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public Intent SetData(Net.Uri data) { Data = data; Type = null; return this; }

        public Intent SetDataAndType(Net.Uri data, string type) { Data = data; Type = type; return this; }

        public Intent SetType(string type) { Data = null; Type = type; return this; }

        public Intent PutExtra(string name, bool value) { _extras[name] = value; return this; }

        public bool GetBooleanExtra(string name, bool defaultValue) => _extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;

        public Intent PutExtra(string name, string value) { _extras[name] = value; return this; }

        public Intent PutExtra(string name, int value) { _extras[name] = value; return this; }

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v as string : null;

        public int GetIntExtra(string name, int defaultValue) => _extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        public override string ToString() =>
            "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "") +
            (Type != null ? "typ=" + Type + " " : "") + (Component != null ? "cmp=" + Component.Name + " " : "") + "}";
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearWhenTaskReset = 0x80000,
        NewTask = 0x10000000,
        ClearTop = 0x4000000,
    }

    public class ClipData : Java.Lang.Object
    {
        readonly List<Item> _items = new List<Item>();

        public ClipData(IEnumerable<Item> items) { _items.AddRange(items); }

        public string Label { get; private set; }

        public static ClipData NewPlainText(string label, string text) => new ClipData(new[] { new Item(text) }) { Label = label };

        public static ClipData NewUri(ContentResolver resolver, string label, Net.Uri uri) => new ClipData(new[] { new Item(uri) }) { Label = label };

        public int ItemCount => _items.Count;

        public Item GetItemAt(int index) => _items[index];

        public class Item : Java.Lang.Object
        {
            public Item(Net.Uri uri) { Uri = uri; }

            public Item(string text) { Text = text; }

            public Net.Uri Uri { get; }

            public string Text { get; }
        }
    }

    /// <summary>The phone's clipboard.</summary>
    public class ClipboardManager : Java.Lang.Object
    {
        internal static readonly ClipboardManager Instance = new ClipboardManager();

        public ClipData PrimaryClip { get; set; }
    }

    /// <summary>A receiver of broadcasts; the ones the manifest declares get the intents sent for their action.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        /// <summary>
        /// Receivers run at once on the calling thread, each as a new instance; Android delivers
        /// broadcasts asynchronously.
        /// </summary>
        internal static void Deliver(Context context, Intent intent)
        {
            if (intent.Component != null && typeof(BroadcastReceiver).IsAssignableFrom(intent.Component))
            {
                ((BroadcastReceiver)Activator.CreateInstance(intent.Component)).OnReceive(context, intent);
                return;
            }
            foreach (var type in PM.PackageManager.Instance.ComponentsFor("receiver", intent.Action))
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(context, intent);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }

        public int Which { get; }
    }

    /// <summary>The content providers of the phone: the phone book (from Android.Phone.Contacts), and the media
    /// documents that the phone's picker hands out (content://…/document/image:ID) with their files in MediaStore.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        const string MediaDocuments = "content://com.android.providers.media.documents/document/";

        static readonly List<string> Media = new List<string>();

        /// <summary>The document URI of a picked media file.</summary>
        internal static Net.Uri MediaDocument(string path, string kind)
        {
            lock (Media)
            {
                var i = Media.IndexOf(path);
                if (i < 0) { Media.Add(path); i = Media.Count - 1; }
                return Net.Uri.Parse(MediaDocuments + kind + "%3A" + (i + 1));
            }
        }

        public Database.ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var rows = new List<Dictionary<string, string>>();
            var key = uri?.ToString();
            if (key != null && key.StartsWith(MediaDocuments))
            {
                rows.Add(new Dictionary<string, string> { ["document_id"] = global::System.Uri.UnescapeDataString(key.Substring(MediaDocuments.Length)) });
                return new Database.Cursor(projection ?? new[] { "document_id" }, rows);
            }
            if (key == Provider.MediaStore.Images.Media.ExternalContentUri.ToString())
            {
                lock (Media)
                    for (int i = 0; i < Media.Count; i++)
                        if (selection == null || selectionArgs?[0] == (i + 1).ToString())
                            rows.Add(new Dictionary<string, string> { ["_id"] = (i + 1).ToString(), ["_data"] = Media[i] });
                return new Database.Cursor(projection ?? new[] { "_id", "_data" }, rows);
            }
            // Contact queries ignore the selection, its arguments and the sort order here, all of
            // which Android's provider applies.
            var contacts = Phone.Contacts;
            for (int i = 0; i < contacts.Count; i++)
            {
                var id = (i + 1).ToString();
                if (key == Provider.ContactsContract.CommonDataKinds.Phone.ContentUri.ToString())
                    foreach (var number in contacts[i].Phones)
                        rows.Add(new Dictionary<string, string> { ["_id"] = id, ["display_name"] = contacts[i].Name, ["data1"] = number, ["contact_id"] = id });
                else if (key == Provider.ContactsContract.CommonDataKinds.Email.ContentUri.ToString())
                    foreach (var email in contacts[i].Emails)
                        rows.Add(new Dictionary<string, string> { ["_id"] = id, ["data1"] = email, ["contact_id"] = id });
            }
            if (rows.Count == 0 && key != Provider.ContactsContract.CommonDataKinds.Phone.ContentUri.ToString()
                && key != Provider.ContactsContract.CommonDataKinds.Email.ContentUri.ToString())
                return null;
            return new Database.Cursor(projection ?? rows.FirstOrDefault()?.Keys.ToArray() ?? new string[0], rows);
        }
    }
}

namespace Android.Content.PM
{
    /// <summary>Answers about the installed app from its manifest (the AndroidManifest.xml resource of the app's
    /// assembly, the one holding the launched activity).</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

        internal static Assembly AppAssembly;

        XElement _manifest;

        internal XElement Manifest
        {
            get
            {
                if (_manifest != null || AppAssembly == null) return _manifest;
                var name = AppAssembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("AndroidManifest.xml"));
                if (name == null) return null;
                using (var s = AppAssembly.GetManifestResourceStream(name)) _manifest = XElement.Load(s);
                return _manifest;
            }
        }

        PackageInfo App()
        {
            var m = Manifest ?? throw new NameNotFoundException("no manifest");
            int.TryParse(m.Attribute(A + "versionCode")?.Value, out var code);
            var metaData = new OS.Bundle();
            foreach (var md in m.Descendants("meta-data"))
                metaData.PutString(md.Attribute(A + "name")?.Value, md.Attribute(A + "value")?.Value);
            return new PackageInfo
            {
                VersionName = m.Attribute(A + "versionName")?.Value,
                VersionCode = code,
                ApplicationInfo = new ApplicationInfo { PackageName = m.Attribute("package")?.Value, MetaData = metaData },
            };
        }

        public PackageInfo GetPackageInfo(string packageName, int flags) => Check(packageName, App());

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags) => Check(packageName, App()).ApplicationInfo;

        public ApplicationInfo GetApplicationInfo(string packageName, int flags) => GetApplicationInfo(packageName, (PackageInfoFlags)flags);

        /// <summary>No store installed the app here: it has no installer.</summary>
        public string GetInstallerPackageName(string packageName)
        {
            Check(packageName, App());
            return null;
        }

        static PackageInfo Check(string packageName, PackageInfo info) =>
            info.ApplicationInfo.PackageName == packageName ? info : throw new NameNotFoundException(packageName);

        /// <summary>The receiver or service classes (kind "receiver", "service") that the manifest declares for an action.</summary>
        internal IEnumerable<Type> ComponentsFor(string kind, string action)
        {
            if (Manifest == null || action == null) yield break;
            foreach (var r in Manifest.Descendants(kind))
                if (r.Descendants("action").Any(a => a.Attribute(A + "name")?.Value == action))
                {
                    var cls = r.Attribute(A + "name")?.Value;
                    var type = AppAssembly.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, cls, StringComparison.OrdinalIgnoreCase));
                    if (type != null) yield return type;
                }
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string m) : base(m) { }
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public OS.Bundle MetaData { get; set; }
        public string PackageName { get; set; }
    }

    [Flags]
    public enum PackageInfoFlags { MetaData = 0x80 }

    public enum Permission { Denied = -1, Granted = 0 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
}

namespace Android.Content.Res
{
    /// <summary>The app's resources: the screen, the configuration, the assets and the colours of Resources/values.</summary>
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// Here System holds the app's own resources; Android's Resources.getSystem() has only the
        /// system's.
        /// </summary>
        public static Resources System { get; } = new Resources();

        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();

        public Configuration Configuration { get; } = new Configuration();

        public AssetManager Assets { get; } = new AssetManager();

        /// <summary>A colour resource of the app (its Resource.Color id → the value in Resources/values).</summary>
        public Graphics.Color GetColor(int id, Theme theme) => Graphics.Color.Parse(AppResources.Value(id, "color"));

        /// <summary>An id by name and type, as the app's Resource class holds it; 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage) => AppResources.Id(name, defType);

        /// <summary>A dimension in pixels: the dimen resource of the app (dp scaled by the screen density).</summary>
        public int GetDimensionPixelSize(int id)
        {
            var v = AppResources.Value(id, "dimen") ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            var num = float.Parse(new string(v.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()), global::System.Globalization.CultureInfo.InvariantCulture);
            // Every unit but px is scaled as dp here, so sp ignores ScaledDensity, unlike Android.
            // For example, "16dp" at Density 3 gives (int)(48 + 0.5) = 48 pixels.
            return (int)(v.EndsWith("px") ? num : num * DisplayMetrics.Density + 0.5f);
        }

        public class Theme : Java.Lang.Object { }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string m) : base(m) { }
        }
    }

    /// <summary>Looks up the app's resources: ids in its generated Resource class, values in its Resources/values
    /// files (embedded in the app's assembly under their Android path).</summary>
    static class AppResources
    {
        static Type ResourceClass(string kind)
        {
            var asm = PM.PackageManager.AppAssembly;
            var res = asm?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null);
            return res?.GetNestedType(char.ToUpperInvariant(kind[0]) + kind.Substring(1));
        }

        internal static int Id(string name, string kind)
        {
            var f = ResourceClass(kind)?.GetField(name);
            return f == null ? 0 : (int)f.GetValue(null);
        }

        internal static string Name(int id, string kind) =>
            ResourceClass(kind)?.GetFields().FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;

        internal static string Value(int id, string kind)
        {
            var name = Name(id, kind) ?? throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            foreach (var values in Files("values/"))
            {
                var el = values.Elements(kind).FirstOrDefault(e => (string)e.Attribute("name") == name);
                if (el != null) return el.Value.Trim();
            }
            throw new Resources.NotFoundException(kind + "/" + name);
        }

        /// <summary>The app's resource XML files whose Android path starts with a folder, e.g. "menu/".</summary>
        internal static IEnumerable<XElement> Files(string folder)
        {
            var asm = PM.PackageManager.AppAssembly;
            if (asm == null) yield break;
            foreach (var n in asm.GetManifestResourceNames().Where(n => n.Replace('\\', '/').Contains("Resources/" + folder)))
                using (var s = asm.GetManifestResourceStream(n))
                    yield return XElement.Load(s);
        }

        /// <summary>The image file of a drawable (Resources/drawable/NAME.png or .jpg); null for a drawable
        /// written as XML.</summary>
        internal static Stream Image(int id)
        {
            var name = Name(id, "drawable") ?? throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            var asm = PM.PackageManager.AppAssembly;
            var n = asm.GetManifestResourceNames().FirstOrDefault(r =>
                r.Replace('\\', '/').EndsWith("Resources/drawable/" + name + ".png") || r.Replace('\\', '/').EndsWith("Resources/drawable/" + name + ".jpg"));
            return n == null ? null : asm.GetManifestResourceStream(n);
        }

        internal static XElement File(string folder, int id, string kind)
        {
            var name = Name(id, kind) ?? throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            var asm = PM.PackageManager.AppAssembly;
            var n = asm.GetManifestResourceNames().FirstOrDefault(r => r.Replace('\\', '/').EndsWith("Resources/" + folder + name + ".xml"))
                ?? throw new Resources.NotFoundException(folder + name);
            using (var s = asm.GetManifestResourceStream(n)) return XElement.Load(s);
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;

        public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal;

        public Java.Util.Locale Locale => Java.Util.Locale.Default;

        public OS.LocaleList Locales => new OS.LocaleList(Java.Util.Locale.Default);
    }

    /// <summary>The app's assets: files of its Assets folder, embedded in its assembly under "Assets/".</summary>
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName)
        {
            var asm = PM.PackageManager.AppAssembly;
            var n = asm?.GetManifestResourceNames().FirstOrDefault(r => r.Replace('\\', '/').EndsWith("Assets/" + fileName));
            if (n == null) throw new Java.IO.FileNotFoundException(fileName);
            return asm.GetManifestResourceStream(n);
        }
    }

    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    [Flags]
    public enum ScreenLayout { SizeSmall = 1, SizeNormal = 2, SizeLarge = 3, SizeXlarge = 4, SizeMask = 0xf }
}

namespace Android.App
{
    public class Application : Content.Context
    {
        /// <summary>The app's context: the activity that the phone launched.</summary>
        public static Content.Context Context { get; internal set; }
    }

    public class Activity : Content.Context
    {
        /// <summary>
        /// An activity is its own application context here; Android gives the Application object.
        /// </summary>
        public override Content.Context ApplicationContext => this;

        public Views.Window Window { get; } = new Views.Window();

        public Content.Intent Intent { get; set; }

        public Views.LayoutInflater LayoutInflater => new Views.LayoutInflater(this);

        public bool IsFinishing { get; private set; }

        /// <summary>The view tree of the activity (set by SetContentView).</summary>
        public Views.View ContentView { get; private set; }

        protected virtual void OnCreate(OS.Bundle savedInstanceState)
        {
            // Application.Context and the app's assembly are set only here, so an activity whose
            // OnCreate skips the base call leaves them unset.
            if (Application.Context == null) Application.Context = this;
            Content.PM.PackageManager.AppAssembly ??= GetType().Assembly;
        }

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnDestroy() { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Content.PM.Permission[] grantResults) { }

        /// <summary>Asks the phone for content (a picked photo, video or file, which the user gives as a path);
        /// the answer comes back to OnActivityResult on the UI thread.</summary>
        public void StartActivityForResult(Content.Intent intent, int requestCode)
        {
            if (intent.Action != Content.Intent.ActionGetContent)
            {
                // Only GET_CONTENT ever answers here. Any other intent is started and
                // OnActivityResult is never called, unlike Android, which reports back when the
                // started activity finishes.
                StartActivity(intent);
                return;
            }
            var type = intent.Type ?? "*/*";
            var kind = type.StartsWith("image/") ? "image" : type.StartsWith("video/") ? "video" : null;
            var request = Elronia.Stubs.PhoneHost.Ask(kind == "image" ? "pick photo" : kind == "video" ? "pick video" : "pick file", null, null);
            request.GetAwaiter().OnCompleted(() =>
            {
                var path = request.GetAwaiter().GetResult();
                Phone.Post(() =>
                {
                    if (string.IsNullOrEmpty(path) || !global::System.IO.File.Exists(path))
                    {
                        OnActivityResult(requestCode, Result.Canceled, null);
                        return;
                    }
                    var data = new Content.Intent().SetData(kind == null ? Net.Uri.FromFile(new Java.IO.File(path)) : Content.ContentResolver.MediaDocument(path, kind));
                    OnActivityResult(requestCode, Result.Ok, data);
                });
            });
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Content.Intent data) { }

        public void SetContentView(int layoutResId) => ContentView = LayoutInflater.Inflate(layoutResId, null);

        public T FindViewById<T>(int id) where T : Views.View => ContentView?.FindViewById<T>(id);

        /// <summary>
        /// Only sets the flag; Android goes on to pause, stop and destroy the activity.
        /// </summary>
        public virtual void Finish() => IsFinishing = true;

        /// <summary>
        /// Finishes this activity alone; Android also finishes the ones below it that share its
        /// affinity.
        /// </summary>
        public void FinishAffinity() => Finish();

        /// <summary>The phone's side of the lifecycle: what the system does to start and show an activity.</summary>
        public void PerformCreate(OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformResume() => OnResume();

        public void PerformPause() => OnPause();

        public void PerformDestroy() => OnDestroy();
    }

    public class Service : Content.Context { }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public class AlertDialog : Java.Lang.Object
    {
        internal AlertDialog() { }

        public string Message { get; private set; }

        /// <summary>The buttons as the dialog shows them, each with what a tap on it runs.</summary>
        public List<(string Text, Action Tap)> Buttons { get; } = new List<(string, Action)>();

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Content.Context context) { }

            public Builder SetMessage(string message) { _dialog.Message = message; return this; }

            public Builder SetPositiveButton(string text, EventHandler<Content.DialogClickEventArgs> handler) => Add(text, handler, -1);

            public Builder SetNegativeButton(string text, EventHandler<Content.DialogClickEventArgs> handler) => Add(text, handler, -2);

            Builder Add(string text, EventHandler<Content.DialogClickEventArgs> handler, int which)
            {
                _dialog.Buttons.Add((text, () => handler?.Invoke(_dialog, new Content.DialogClickEventArgs(which))));
                return this;
            }

            /// <summary>Asks the user; the button answered runs its handler on the UI thread.</summary>
            public AlertDialog Show()
            {
                var request = Elronia.Stubs.PhoneHost.Ask("alert", _dialog.Message, _dialog.Buttons.Select(b => b.Text));
                request.GetAwaiter().OnCompleted(() =>
                {
                    var answer = request.GetAwaiter().GetResult();
                    var button = _dialog.Buttons.FirstOrDefault(b => b.Text == answer);
                    if (button.Tap != null) Phone.Post(button.Tap);
                });
                return _dialog;
            }
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal Notification() { }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public int SmallIcon { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public string ChannelId { get; internal set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager FromContext(Content.Context context) => new NotificationManager();

        /// <summary>
        /// The id is ignored here; Android replaces a shown notification that has the same id.
        /// </summary>
        public void Notify(int id, Notification notification) => Phone.Notify("notification", notification.Title + ": " + notification.Text);
    }

    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Content.Intent intent) { Intent = intent; }

        public Content.Intent Intent { get; }

        /// <summary>
        /// Request code and flags are ignored here, so UpdateCurrent and OneShot have no effect,
        /// unlike Android.
        /// </summary>
        public static PendingIntent GetActivity(Content.Context context, int requestCode, Content.Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent);
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x8000000 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool Immersive { get; set; }
        public Content.PM.LaunchMode LaunchMode { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public void PutString(string key, string value) { if (key != null) _values[key] = value; }

        public string GetString(string key) => key != null && _values.TryGetValue(key, out var v) ? v : null;
    }

    /// <summary>The device: the phone's maker and model, as the host sets them (`--device`); a plain Android phone by default.</summary>
    public static class Build
    {
        public static string Manufacturer { get; set; } = "Google";

        public static string Model { get; set; } = "Pixel 4a";

        public static class VERSION
        {
            /// <summary>The Android version the app targets (its manifest's targetSdkVersion).</summary>
            public static BuildVersionCodes SdkInt
            {
                get
                {
                    var sdk = Content.PM.PackageManager.Instance.Manifest?.Element("uses-sdk")
                        ?.Attribute((XNamespace)"http://schemas.android.com/apk/res/android" + "targetSdkVersion")?.Value;
                    // This is the target SDK from the manifest, or N when it is absent; Android's
                    // SdkInt is the device's own API level.
                    return int.TryParse(sdk, out var v) ? (BuildVersionCodes)v : BuildVersionCodes.N;
                }
            }
        }
    }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30 }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryDcim = "DCIM";
        public const string DirectoryDocuments = "Documents";
        public const string MediaMounted = "mounted";

        /// <summary>The phone's shared storage: a folder beside the app's files, with the Download folder every phone has.</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var dir = Path.Combine(Phone.DataDirectory, "sdcard");
                Directory.CreateDirectory(Path.Combine(dir, DirectoryDownloads));
                return new Java.IO.File(dir);
            }
        }

        public static string ExternalStorageState => MediaMounted;

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(Directory.CreateDirectory(Path.Combine(ExternalStorageDirectory.Path, type)).FullName);
    }

    /// <summary>Posts work to the thread it was made on (the UI thread).</summary>
    public class Handler : Java.Lang.Object
    {
        readonly global::System.Threading.SynchronizationContext _context =
            global::System.Threading.SynchronizationContext.Current ?? Phone.UiContext;

        public bool PostDelayed(Action action, long delayMillis)
        {
            var ctx = _context;
            global::System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ =>
            {
                // With no captured context the action runs on a thread-pool thread; Android's
                // Handler() throws on a thread without a Looper.
                if (ctx == null) action();
                else ctx.Post(__ => action(), null);
            });
            return true;
        }
    }

    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

        /// <summary>Keeps the CPU awake while held; here it only counts its holders.</summary>
        public class WakeLock : Java.Lang.Object
        {
            bool _counted = true;

            internal WakeLock(string tag) { Tag = tag; }

            public string Tag { get; }

            public int HoldCount { get; private set; }

            public bool IsHeld => HoldCount > 0;

            public void SetReferenceCounted(bool value) => _counted = value;

            public void Acquire() => HoldCount = _counted ? HoldCount + 1 : 1;

            public void Release()
            {
                // Throws on any release while not held; Android throws this only for a
                // reference-counted lock.
                if (HoldCount == 0) throw new Java.Lang.RuntimeException("WakeLock under-locked " + Tag);
                HoldCount = _counted ? HoldCount - 1 : 0;
            }
        }
    }

    [Flags]
    public enum WakeLockFlags { Partial = 1 }

    public class LocaleList : Java.Lang.Object
    {
        readonly Java.Util.Locale[] _locales;

        internal LocaleList(params Java.Util.Locale[] locales) { _locales = locales; }

        public Java.Util.Locale Get(int index) => _locales[index];
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => (T)(object)instance;
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public enum DisplayMetricsDensity { Medium = 160, High = 240, Xhigh = 320, Xxhigh = 480 }

    /// <summary>The screen. The host that plays the phone sets its size and density.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 3f;
        public float ScaledDensity { get; set; } = 3f;
        public DisplayMetricsDensity DensityDpi => (DisplayMetricsDensity)(int)(Density * 160);
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                default: return value;
            }
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToNext();
        bool MoveToFirst();
        string GetString(int columnIndex);
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        void Close();
    }

    sealed class Cursor : Java.Lang.Object, ICursor
    {
        readonly string[] _columns;
        readonly List<Dictionary<string, string>> _rows;
        int _position = -1;

        internal Cursor(string[] columns, List<Dictionary<string, string>> rows) { _columns = columns; _rows = rows; }

        public bool MoveToNext() => ++_position < _rows.Count;

        public bool MoveToFirst() => (_position = 0) < _rows.Count;

        public string GetString(int columnIndex) =>
            _rows[_position].TryGetValue(_columns[columnIndex], out var v) ? v : null;

        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);

        public int GetColumnIndexOrThrow(string columnName)
        {
            var i = GetColumnIndex(columnName);
            return i >= 0 ? i : throw new ArgumentException("column '" + columnName + "' does not exist");
        }

        public void Close() => Dispose();
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _text;

        Uri(string text) { _text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri(new global::System.Uri(file.AbsolutePath).AbsoluteUri);

        public string Scheme => _text.Contains(':') ? _text.Substring(0, _text.IndexOf(':')) : null;

        public string Path => Scheme == "file" ? new global::System.Uri(_text).LocalPath : _text.Substring(_text.IndexOf(':') + 1);

        public override string ToString() => _text;
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1, Ethernet = 9 }

    /// <summary>The machine's network: its interfaces that are up (there is no mobile network here).</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        static IEnumerable<global::System.Net.NetworkInformation.NetworkInterface> Up() =>
            global::System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Where(n =>
                n.OperationalStatus == global::System.Net.NetworkInformation.OperationalStatus.Up &&
                n.NetworkInterfaceType != global::System.Net.NetworkInformation.NetworkInterfaceType.Loopback);

        public NetworkInfo ActiveNetworkInfo => Up().Any() ? new NetworkInfo(true) : null;

        public NetworkInfo GetNetworkInfo(ConnectivityType type) =>
            type == ConnectivityType.Mobile ? null : new NetworkInfo(Up().Any());
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(bool connected) { IsConnected = connected; }

        public bool IsConnected { get; }
    }
}

namespace Android.Provider
{
    public static class ContactsContract
    {
        public static class Contacts
        {
            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string DisplayName = "display_name";
            }
        }

        public static class CommonDataKinds
        {
            public static class Phone
            {
                public static Net.Uri ContentUri { get; } = Net.Uri.Parse("content://com.android.contacts/data/phones");
                public const string Number = "data1";

                public static class InterfaceConsts { public const string ContactId = "contact_id"; }
            }

            public static class Email
            {
                public static Net.Uri ContentUri { get; } = Net.Uri.Parse("content://com.android.contacts/data/emails");
                public const string Address = "data1";

                public static class InterfaceConsts { public const string ContactId = "contact_id"; }
            }
        }
    }

    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static Net.Uri ExternalContentUri { get; } = Net.Uri.Parse("content://media/external/images/media");

                public static class InterfaceConsts { public const string Data = "_data"; }
            }
        }
    }
}

namespace Android.Telephony
{
    public enum PhoneType { None = 0, Gsm = 1, Cdma = 2, Sip = 3 }

    /// <summary>The phone's SIM and mobile network: the machine that plays the phone has none.</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        public string SimCountryIso => "";
        public string NetworkCountryIso => "";
        public string NetworkOperator => "";
        public string NetworkOperatorName => "";
        public PhoneType PhoneType => PhoneType.None;
    }

    public class SmsManager : Java.Lang.Object
    {
        public static SmsManager Default { get; } = new SmsManager();

        public void SendTextMessage(string destinationAddress, string scAddress, string text, App.PendingIntent sentIntent, App.PendingIntent deliveryIntent)
        {
            // The sent and delivery intents are never fired here, unlike Android.
            Phone.Notify("sms", destinationAddress + ": " + text);
        }
    }
}
