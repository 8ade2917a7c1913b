// Stands in for Android's Xamarin.Forms platform (Xamarin.Forms.Platform.Android): Forms.Init, the activity that
// hosts the app, ExportRenderer and the renderer base classes that 001_ElroniaDroid derives from. Forms runs
// headless here: Init installs platform services that post to the UI thread of the host; renderers keep their
// element and native control in step and draw nothing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        /// <summary>The activity that Init was called with.</summary>
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>Installs the platform services (RuntimePlatform Android; timers and main-thread calls posted
        /// to the SynchronizationContext current here, the UI thread's), then registers the app's
        /// [assembly: ExportRenderer] and [assembly: Dependency] classes.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Android.App.Application.Context ??= activity;
            Android.Content.PM.PackageManager.AppAssembly ??= activity.GetType().Assembly;
            Phone.UiContext = SynchronizationContext.Current;
            Device.PlatformServices = new PlatformServices(Phone.UiContext, Thread.CurrentThread);
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new PhoneDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        sealed class PhoneDeviceInfo : DeviceInfo
        {
            static Android.Util.DisplayMetrics M => Android.Content.Res.Resources.System.DisplayMetrics;

            public override Size PixelScreenSize => new Size(M.WidthPixels, M.HeightPixels);

            public override Size ScaledScreenSize => new Size(M.WidthPixels / M.Density, M.HeightPixels / M.Density);

            public override double ScalingFactor => M.Density;
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var d = new ResourceDictionary();
                foreach (var (key, size) in new[] { (Device.Styles.TitleStyleKey, 24.0), (Device.Styles.SubtitleStyleKey, 16.0),
                    (Device.Styles.BodyStyleKey, 14.0), (Device.Styles.CaptionStyleKey, 12.0), (Device.Styles.ListItemTextStyleKey, 16.0),
                    (Device.Styles.ListItemDetailTextStyleKey, 14.0) })
                    d[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
                return d;
            }
        }

        sealed class PlatformServices : IPlatformServices
        {
            static readonly HttpClient Http = new HttpClient();
            readonly SynchronizationContext _ui;
            readonly Thread _uiThread;

            public PlatformServices(SynchronizationContext ui, Thread uiThread) { _ui = ui; _uiThread = uiThread; }

            public bool IsInvokeRequired => Thread.CurrentThread != _uiThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Always light in this stub, unlike Xamarin.Forms on Android, which follows the
            /// system's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            void Post(Action action)
            {
                // With no synchronization context at Init, work runs on pool threads here, unlike
                // Xamarin.Forms, which posts to the Android main looper.
                if (_ui == null) ThreadPool.QueueUserWorkItem(_ => action());
                else _ui.Post(_ => action(), null);
            }

            public void BeginInvokeOnMainThread(Action action) => Post(action);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Post(() =>
                {
                    if (!callback()) timer.Dispose();
                    else timer.Change(interval, Timeout.InfiniteTimeSpan);
                }), null, interval, Timeout.InfiniteTimeSpan);
            }

            public Ticker CreateTicker() => new PhoneTicker(this);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) =>
                string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
                NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Subtitle => 16,
                NamedSize.Title => 24, _ => 14,
            };

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

            public void OpenUriAction(Uri uri) => Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.ToString())));

            public void QuitApplication() => (Android.App.Application.Context as Android.App.Activity)?.Finish();

            /// <summary>
            /// Only the element's requested size, floored at zero, is returned here, whereas
            /// Xamarin.Forms measures the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(Math.Max(0, view.WidthRequest), Math.Max(0, view.HeightRequest)));

            sealed class PhoneTicker : Ticker
            {
                readonly PlatformServices _services;
                Timer _timer;

                public PhoneTicker(PlatformServices services) { _services = services; }

                protected override void EnableTimer() =>
                    _timer = new Timer(_ => _services.Post(() => SendSignals()), null, 16, 16);

                protected override void DisableTimer()
                {
                    _timer?.Dispose();
                    _timer = null;
                }
            }
        }

        /// <summary>The app's isolated storage: its files folder.</summary>
        sealed class AppStorage : IIsolatedStorageFile
        {
            static string P(string path) => Path.Combine(Phone.DataDirectory, path);

            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(P(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new FileStream(P(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The activity that hosts a Forms app.</summary>
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>The layout of the toolbar (the activity's action bar); set before OnCreate.</summary>
        public static int ToolbarResource { get; set; }

        public Application Application { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (ToolbarResource != 0) SetContentView(ToolbarResource);
        }

        /// <summary>Makes the app current and starts it.</summary>
        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized) throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before this");
            Application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            application.SendStart();
        }

        bool _paused;

        /// <summary>Coming back after a pause resumes the app (the first OnResume follows its start).</summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (_paused) Application?.SendResume();
            _paused = false;
        }

        protected override void OnPause()
        {
            _paused = true;
            Application?.SendSleep();
            base.OnPause();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>Shows a Forms element: keeps it, tells the subclass when it changes and when its properties do.</summary>
    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IRegisterable where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            if (Element != null) Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null) Element.PropertyChanged -= OnElementPropertyChanged;
            base.Dispose(disposing);
        }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(Context context) : base(context) { }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        public ViewRenderer() : base(Forms.Context) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            if (control != null && !ReferenceEquals(control, this)) AddView(control);
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            if (e.NewElement != null && Control == null) SetNativeControl(new global::Android.Widget.Button(Context));
            if (e.NewElement != null) Control.Text = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Button.TextProperty.PropertyName && Control != null) Control.Text = Element.Text;
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>, global::Android.Widget.TextView.IOnEditorActionListener
    {
        public EntryRenderer(Context context) : base(context) { }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use EntryRenderer(Context) instead.")]
        public EntryRenderer() : base(Forms.Context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new global::Android.Widget.EditText(Context));
                Control.AfterTextChanged += (s, a) => { if (Element != null) Element.Text = a.Editable.ToString(); };
            }
            if (e.NewElement != null) Control.Text = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Entry.TextProperty.PropertyName && Control != null) Control.Text = Element.Text;
        }

        bool global::Android.Widget.TextView.IOnEditorActionListener.OnEditorAction(global::Android.Widget.TextView v, global::Android.Views.InputMethods.ImeAction actionId, global::Android.Views.KeyEvent e)
        {
            Element?.SendCompleted();
            return true;
        }
    }

    /// <summary>
    /// Has no native scroll view and lays out nothing in this stub, unlike Xamarin.Forms.
    /// </summary>
    public class ScrollViewRenderer : VisualElementRenderer<ScrollView>
    {
        public ScrollViewRenderer(Context context) : base(context) { }
    }

    public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
    {
        public ImageRenderer(Context context) : base(context) { }

        /// <summary>
        /// The image source is never loaded into the ImageView in this stub, unlike Xamarin.Forms.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            if (e.NewElement != null && Control == null) SetNativeControl(new global::Android.Widget.ImageView(Context));
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            if (e.NewElement != null && Control == null) SetNativeControl(new global::Android.Webkit.WebView(Context));
            if (e.NewElement?.Source is UrlWebViewSource url) Control.LoadUrl(url.Url);
            else if (e.NewElement?.Source is HtmlWebViewSource html) Control.LoadDataWithBaseURL(html.BaseUrl, html.Html, "text/html", "UTF-8", null);
        }
    }

    public class TableViewRenderer : ViewRenderer<TableView, global::Android.Widget.ListView>
    {
        public TableViewRenderer(Context context) : base(context) { }

        public TableViewModelRenderer Adapter { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
        {
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new global::Android.Widget.ListView(Context));
            Adapter = GetModelRenderer(Control, e.NewElement);
        }

        protected virtual TableViewModelRenderer GetModelRenderer(global::Android.Widget.ListView listView, TableView view) =>
            new TableViewModelRenderer(Context, listView, view);
    }

    /// <summary>The rows of a TableView: each section's title, then its cells.</summary>
    public class TableViewModelRenderer : global::Android.Widget.BaseAdapter
    {
        readonly TableView _view;

        public TableViewModelRenderer(Context context, global::Android.Widget.ListView listView, TableView view)
        {
            Context = context;
            _view = view;
        }

        protected Context Context { get; }

        List<Cell> Rows() => _view.Root.SelectMany(s => new Cell[] { new TextCell { Text = s.Title } }.Concat(s)).ToList();

        public override int Count => Rows().Count;

        public override Java.Lang.Object GetItem(int position) => null;

        public override long GetItemId(int position) => position;

        protected Cell GetCellForPosition(int position) => Rows()[position];

        public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, global::Android.Views.ViewGroup parent)
        {
            // Every row shows as plain text here, and only a TextCell's text, whereas
            // Xamarin.Forms builds a view for each cell type.
            var cell = GetCellForPosition(position);
            var view = convertView as global::Android.Widget.TextView ?? new global::Android.Widget.TextView(Context);
            view.Text = (cell as TextCell)?.Text;
            return view;
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            self.IsDefault ? global::Android.Graphics.Color.Black
            : global::Android.Graphics.Color.Argb((int)(self.A * 255), (int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255));
    }

    /// <summary>
    /// GetDrawable gives an empty Drawable for any name the app has here, not the image Android
    /// would load.
    /// </summary>
    public static class ResourceManager
    {
        /// <summary>The app's drawable of this name, or null when it has none.</summary>
        public static global::Android.Graphics.Drawables.Drawable GetDrawable(Context context, string name) =>
            global::Android.Content.Res.AppResources.Id(name, "drawable") == 0 ? null : new global::Android.Graphics.Drawables.Drawable();
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>Shows a NavigationPage: its toolbar holds the current page's title and toolbar items.</summary>
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        readonly AndroidX.AppCompat.Widget.Toolbar _toolbar;
        Page _current;

        public NavigationPageRenderer(Context context) : base(context)
        {
            _toolbar = new AndroidX.AppCompat.Widget.Toolbar(context);
            AddView(_toolbar);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e) => UpdateToolbar();

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == NavigationPage.CurrentPageProperty.PropertyName) UpdateToolbar();
        }

        void UpdateToolbar()
        {
            if (_current != null)
                foreach (var item in _current.ToolbarItems) item.PropertyChanged -= OnToolbarItemPropertyChanged;
            _current = Element?.CurrentPage;
            _toolbar.Title = _current?.Title;
            _toolbar.Menu.Clear();
            if (_current == null) return;
            foreach (var item in _current.ToolbarItems)
            {
                UpdateMenuItemIcon(Context, _toolbar.Menu.Add(item.Text), item);
                item.PropertyChanged += OnToolbarItemPropertyChanged;
            }
        }

        protected virtual void UpdateMenuItemIcon(Context context, global::Android.Views.IMenuItem menuItem, ToolbarItem toolBarItem)
        {
            if (toolBarItem.IconImageSource is FileImageSource file)
                ((global::Android.Views.Menu.Item)menuItem).Icon = ResourceManager.GetDrawable(context, Path.GetFileNameWithoutExtension(file.File));
        }

        protected virtual void OnToolbarItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == MenuItem.TextProperty.PropertyName || e.PropertyName == MenuItem.IconImageSourceProperty.PropertyName)
                UpdateToolbar();
        }
    }

    /// <summary>
    /// Shows no tabs in this stub, unlike Xamarin.Forms.
    /// </summary>
    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
    {
        public TabbedPageRenderer(Context context) : base(context) { }
    }
}
