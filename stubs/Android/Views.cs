// Stands in for Android (Mono.Android): Android.Views, Android.Widget, Android.Text, Android.Webkit, with the members
// that 001_ElroniaDroid calls. Views and widgets hold their state and draw nothing: there is no screen here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }

        public Content.Res.Resources Resources => Context?.Resources ?? Content.Res.Resources.System;

        public int Id { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public ViewStates Visibility { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public bool VerticalScrollBarEnabled { get; set; }

        public bool HorizontalScrollBarEnabled { get; set; }

        public float Elevation { get; set; }

        public ViewOutlineProvider OutlineProvider { get; set; }

        public bool Focusable { get; set; }

        public bool IsFocused { get; private set; }

        public bool LongClickable { get; set; }

        public bool Enabled { get; set; } = true;

        public bool FitsSystemWindows { get; private set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Color BackgroundColor { get; private set; }

        public int BackgroundResource { get; private set; }

        public ViewGroup Parent { get; internal set; }

        internal Window Window { get; set; }

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        /// <summary>The part of the window not covered by the soft keyboard.</summary>
        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            var root = this;
            while (root.Parent != null) root = root.Parent;
            outRect.Set(0, 0, root.Width, root.Height - (root.Window?.SoftInputHeight ?? 0));
        }

        public void SetBackgroundColor(Color color) => BackgroundColor = color;

        public void SetBackgroundResource(int resid) => BackgroundResource = resid;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom;
        }

        public void SetFitsSystemWindows(bool fitSystemWindows) => FitsSystemWindows = fitSystemWindows;

        /// <summary>
        /// Any ViewGroup or TextView takes focus here even when Focusable is false, and no other
        /// view loses focus. On Android a view that cannot take focus gives false.
        /// </summary>
        public bool RequestFocus() => IsFocused = Focusable || this is ViewGroup || this is Widget.TextView;

        internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        IEnumerable<View> Tree() => new[] { this }.Concat(Children.SelectMany(c => c.Tree()));

        public View FindViewById(int id) => Tree().FirstOrDefault(v => v.Id == id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewWithTag(Java.Lang.Object tag) => Tree().FirstOrDefault(v => Equals(v.Tag, tag));

        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<GenericMotionEventArgs> GenericMotion;
        /// <summary>
        /// Nothing here raises Touch, LongClick, GenericMotion or Click. On Android the view raises
        /// them from user input.
        /// </summary>
        public event EventHandler Click;

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class GenericMotionEventArgs : EventArgs
        {
            public GenericMotionEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        internal override IEnumerable<View> Children => _children;

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public virtual void AddView(View child)
        {
            if (child.Parent != null) throw new Java.Lang.RuntimeException("The specified child already has a parent.");
            _children.Add(child);
            child.Parent = this;
        }

        public virtual void RemoveView(View view)
        {
            if (_children.Remove(view)) view.Parent = null;
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum MotionEventActions
    {
        Down = 0, Up = 1, Move = 2, Cancel = 3, PointerDown = 5, PointerUp = 6,
        Mask = 0xff, PointerIndexMask = 0xff00, PointerIndexShift = 8,
    }

    public class KeyEvent : Java.Lang.Object { }

    /// <summary>A touch: the action and the position of each pointer (the host makes them).</summary>
    public class MotionEvent : Java.Lang.Object
    {
        readonly (int Id, float X, float Y)[] _pointers;

        public MotionEvent(MotionEventActions action, params (int Id, float X, float Y)[] pointers)
        {
            Action = action;
            _pointers = pointers;
        }

        public MotionEventActions Action { get; }

        public int PointerCount => _pointers.Length;

        public float GetX() => _pointers[0].X;
        public float GetY() => _pointers[0].Y;
        public float GetX(int pointerIndex) => _pointers[pointerIndex].X;
        public float GetY(int pointerIndex) => _pointers[pointerIndex].Y;
        /// <summary>
        /// Raw coordinates equal the view's coordinates here. On Android they are relative to the
        /// screen.
        /// </summary>
        public float RawX => GetX();
        public float RawY => GetY();
        public int GetPointerId(int pointerIndex) => _pointers[pointerIndex].Id;
    }

    /// <summary>Tells taps, double taps, long presses and flings apart from the touches it is fed.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        static readonly TimeSpan DoubleTapTimeout = TimeSpan.FromMilliseconds(300);
        static readonly TimeSpan LongPressTimeout = TimeSpan.FromMilliseconds(500);

        readonly IOnGestureListener _listener;
        MotionEvent _down;
        DateTime _downAt, _lastTapAt;

        public GestureDetector(IOnGestureListener listener) { _listener = listener; }

        public bool OnTouchEvent(MotionEvent e)
        {
            var now = DateTime.UtcNow;
            switch (e.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                    _down = e;
                    _downAt = now;
                    return _listener.OnDown(e);
                case MotionEventActions.Up:
                    if (_down == null) return false;
                    var down = _down;
                    _down = null;
                    // A long press is reported only when the finger lifts. Android reports it
                    // while the finger is still down, once the timeout has passed.
                    if (now - _downAt >= LongPressTimeout)
                    {
                        _listener.OnLongPress(down);
                        return true;
                    }
                    if (Math.Abs(e.GetX() - down.GetX()) > 20 || Math.Abs(e.GetY() - down.GetY()) > 20)
                    {
                        var secs = (float)Math.Max((now - _downAt).TotalSeconds, 0.001);
                        return _listener.OnFling(down, e, (e.GetX() - down.GetX()) / secs, (e.GetY() - down.GetY()) / secs);
                    }
                    var handled = _listener.OnSingleTapUp(e);
                    if (_listener is IOnDoubleTapListener d)
                    {
                        if (now - _lastTapAt <= DoubleTapTimeout)
                        {
                            _lastTapAt = DateTime.MinValue;
                            // The double tap is reported on the second lift here. Android reports
                            // it on the second down.
                            return d.OnDoubleTap(e) | handled;
                        }
                        _lastTapAt = now;
                        // A single tap is confirmed at once on the first tap. Android confirms it
                        // only after the double-tap timeout passes without a second tap.
                        handled |= d.OnSingleTapConfirmed(e);
                    }
                    return handled;
                default:
                    return false;
            }
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
            void OnLongPress(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
        }

        public interface IOnDoubleTapListener
        {
            bool OnDoubleTap(MotionEvent e);
            bool OnSingleTapConfirmed(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
            public virtual void OnLongPress(MotionEvent e) { }
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual bool OnDoubleTap(MotionEvent e) => false;
            public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
        }
    }

    /// <summary>Makes the views of a layout resource of the app (Resources/layout/NAME.xml).</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

        readonly Context _context;

        internal LayoutInflater(Context context) { _context = context; }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            // Only the id attribute is read, and a root that is not attached to gives no layout
            // parameters. On Android the other attributes and the root's parameters apply.
            var view = Make(Content.Res.AppResources.File("layout/", resource, "layout"));
            if (attachToRoot && root != null)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        /// <summary>The view class a layout names in full (the app's own, or AndroidX's), found without case.</summary>
        static Type ViewClass(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException) { return new Type[0]; } })
                .FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
            ?? throw new Java.Lang.ClassNotFoundException(name);

        View Make(XElement e)
        {
            var name = e.Name.LocalName;
            // Of the framework's views only these seven are known by short name, so any other tag
            // must be a full class name. Android also finds other android.widget and android.view
            // classes by short name.
            View view = name switch
            {
                "ImageView" => new Widget.ImageView(_context),
                "TextView" => new Widget.TextView(_context),
                "ProgressBar" => new Widget.ProgressBar(_context),
                "LinearLayout" => new Widget.LinearLayout(_context),
                "RelativeLayout" => new Widget.RelativeLayout(_context),
                "Button" => new Widget.Button(_context),
                "Spinner" => new Widget.Spinner(_context),
                _ => (View)Activator.CreateInstance(ViewClass(name), _context),
            };
            var id = (string)e.Attribute(A + "id");
            if (id != null) view.Id = Content.Res.AppResources.Id(id.Substring(id.IndexOf('/') + 1), "id");
            if (view is ViewGroup group)
                foreach (var child in e.Elements()) group.AddView(Make(child));
            return view;
        }
    }

    public class ViewOutlineProvider : Java.Lang.Object
    {
        public virtual void GetOutline(View view, Outline outline) => outline.SetRect(0, 0, view.Width, view.Height);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        Drawable Icon { get; }
        Java.Lang.Object ActionView { get; }
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        void RemoveItem(int id);
    }

    /// <summary>The items of a menu, filled from the app's menu resources (Resources/menu/NAME.xml).</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static readonly XNamespace App = "http://schemas.android.com/apk/res-auto";

        readonly List<Item> _items = new List<Item>();

        public int Size() => _items.Count;

        public IMenuItem GetItem(int index) => _items[index];

        public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);

        /// <summary>Removes the items with this id; a menu resource id removes the items that it added.</summary>
        public void RemoveItem(int id) => _items.RemoveAll(i => i.ItemId == id || i.MenuResource == id);

        internal void Inflate(Context context, int menuRes)
        {
            foreach (var item in Content.Res.AppResources.File("menu/", menuRes, "menu").Elements("item"))
            {
                var id = (string)item.Attribute(A + "id");
                var actionViewClass = (string)item.Attribute(App + "actionViewClass");
                // Every item gets an empty icon even without an icon attribute, where Android
                // gives null. SearchView is the only action view class made.
                _items.Add(new Item
                {
                    ItemId = id == null ? 0 : Content.Res.AppResources.Id(id.Substring(id.IndexOf('/') + 1), "id"),
                    MenuResource = menuRes,
                    Title = (string)item.Attribute(A + "title"),
                    Icon = new Drawable(),
                    ActionView = actionViewClass == "androidx.appcompat.widget.SearchView" ? new AndroidX.AppCompat.Widget.SearchView(context) : null,
                });
            }
        }

        internal IMenuItem Add(string title)
        {
            var item = new Item { Title = title };
            _items.Add(item);
            return item;
        }

        internal void Clear() => _items.Clear();

        internal sealed class Item : Java.Lang.Object, IMenuItem
        {
            public int ItemId { get; set; }
            public int MenuResource { get; set; }
            public string Title { get; set; }
            public Drawable Icon { get; set; }
            public Java.Lang.Object ActionView { get; set; }
        }
    }

    public class Window : Java.Lang.Object
    {
        public Window()
        {
            var m = Content.Res.Resources.System.DisplayMetrics;
            DecorView = new ViewGroup(null) { Width = m.WidthPixels, Height = m.HeightPixels, Window = this };
        }

        public WindowManagerFlags Flags { get; private set; }

        public int BackgroundDrawableResource { get; private set; }

        public View DecorView { get; }

        /// <summary>The height of the soft keyboard over the window, in pixels (0 when it is closed).</summary>
        public int SoftInputHeight { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void SetBackgroundDrawableResource(int resId) => BackgroundDrawableResource = resId;

        /// <summary>The phone's keyboard opened (a height) or closed (0): the window is laid out again.</summary>
        public void SetSoftInputHeight(int px)
        {
            SoftInputHeight = px;
            DecorView.ViewTreeObserver.DispatchOnGlobalLayout();
        }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => _listeners.Add(listener);

        public void DispatchOnGlobalLayout()
        {
            foreach (var l in _listeners.ToArray()) l.OnGlobalLayout();
        }

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }
    }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 0x400, TranslucentNavigation = 0x8000000 }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Center = 17, Top = 48, Bottom = 80,
    }

    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }

    /// <summary>The phone has no hardware menu key.</summary>
    public class ViewConfiguration : Java.Lang.Object
    {
        public static ViewConfiguration Get(Context context) => new ViewConfiguration();

        public bool HasPermanentMenuKey => false;
    }

    public enum Keycode { Back = 4, Menu = 82 }

    /// <summary>The phone's keys: the host plays a phone with a back key and nothing else.</summary>
    public static class KeyCharacterMap
    {
        public static bool DeviceHasKey(Keycode keyCode) => keyCode == Keycode.Back;
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
}

namespace Android.Widget
{
    public class TextView : Views.View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }

        public Paint Paint { get; } = new Paint();

        public Typeface Typeface { get; set; }

        public Views.GravityFlags Gravity { get; set; }

        public Views.InputMethods.ImeAction ImeOptions { get; set; }

        public bool AllCaps { get; private set; }

        public Drawable[] CompoundDrawables { get; private set; } = new Drawable[4];

        public void SetAllCaps(bool allCaps) => AllCaps = allCaps;

        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) =>
            CompoundDrawables = new[] { left, top, right, bottom };

        public event EventHandler<Text.AfterTextChangedEventArgs> AfterTextChanged;
        /// <summary>
        /// Neither event is raised by anything here. On Android, editing the text and pressing the
        /// keyboard's action key raise them.
        /// </summary>
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Views.InputMethods.ImeAction actionId, Views.KeyEvent e = null) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public Views.InputMethods.ImeAction ActionId { get; }
            public Views.KeyEvent Event { get; }
        }

        public interface IOnEditorActionListener
        {
            bool OnEditorAction(TextView v, Views.InputMethods.ImeAction actionId, Views.KeyEvent e);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : Views.View
    {
        public ImageView(Context context) : base(context) { }

        public ImageView(Context context, Util.IAttributeSet attrs) : base(context) { }

        public Matrix ImageMatrix { get; set; } = new Matrix();

        public Drawable Drawable { get; private set; }

        public Bitmap Bitmap { get; private set; }

        public ScaleType Scale { get; private set; } = ScaleType.FitCenter;

        public void SetScaleType(ScaleType scaleType) => Scale = scaleType;

        public int ImageResource { get; private set; }

        public void SetImageResource(int resId)
        {
            ImageResource = resId;
            Bitmap = null;
            Drawable = new Drawable();
        }

        public void SetImageBitmap(Bitmap bitmap)
        {
            Bitmap = bitmap;
            Drawable = bitmap == null ? null : new Drawable { IntrinsicWidth = bitmap.Width, IntrinsicHeight = bitmap.Height };
        }

        public enum ScaleType { Matrix, FitXy, FitStart, FitCenter, FitEnd, Center, CenterCrop, CenterInside }
    }

    public class ProgressBar : Views.View
    {
        public ProgressBar(Context context) : base(context) { }

        public bool Indeterminate { get; set; }
    }

    public class LinearLayout : Views.ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : Views.ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class ListView : Views.ViewGroup
    {
        public ListView(Context context) : base(context) { }

        public int DividerHeight { get; set; }

        public Drawable Divider { get; set; } = new Drawable();
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract Views.View GetView(int position, Views.View convertView, Views.ViewGroup parent);

        public event EventHandler DataSetChanged;

        public void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
    }

    public class Spinner : Views.ViewGroup
    {
        public Spinner(Context context) : base(context) { }

        public BaseAdapter Adapter { get; set; }

        public event EventHandler<AdapterView.ItemSelectedEventArgs> ItemSelected;
    }

    public static class AdapterView
    {
        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(Views.View parent, int position, long id) { Parent = parent; Position = position; Id = id; }
            public Views.View Parent { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string _text;

        Toast(string text) { _text = text; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Phone.Notify("toast", _text);
    }
}

namespace Android.Text
{
    public interface IEditable : IEnumerable<char>
    {
        int Length();
        IEditable Delete(int start, int end);
        IEditable Append(Java.Lang.Object text);
    }

    sealed class Editable : Java.Lang.Object, IEditable
    {
        readonly System.Text.StringBuilder _text;

        internal Editable(string text) { _text = new System.Text.StringBuilder(text ?? ""); }

        public int Length() => _text.Length;

        public IEditable Delete(int start, int end) { _text.Remove(start, end - start); return this; }

        public IEditable Append(Java.Lang.Object text) { _text.Append(text); return this; }

        public IEnumerator<char> GetEnumerator() => _text.ToString().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => _text.ToString();
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }

        public IEditable Editable { get; }
    }

    public enum SpanTypes { ExclusiveExclusive = 33, InclusiveInclusive = 18 }

    /// <summary>Text with styled ranges; its text is what is appended.</summary>
    public class SpannableString : Java.Lang.Object
    {
        readonly string _text;

        public SpannableString(string text) { _text = text; }

        public List<(Java.Lang.Object What, int Start, int End)> Spans { get; } = new List<(Java.Lang.Object, int, int)>();

        /// <summary>
        /// The flags are dropped and the range is not checked. Android throws
        /// IndexOutOfBoundsException for a span outside the text.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => Spans.Add((what, start, end));

        public override string ToString() => _text;
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Color color) { ForegroundColor = color; }
        public Color ForegroundColor { get; }
    }

    public class BackgroundColorSpan : Java.Lang.Object
    {
        public BackgroundColorSpan(Color color) { BackgroundColor = color; }
        public Color BackgroundColor { get; }
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool SmoothTransition { get; private set; }

        public void EnableSmoothTransition() => SmoothTransition = true;
    }

    /// <summary>A web view: it keeps what it was given to show and the objects exposed to its scripts; no page
    /// is rendered and no script is run here.</summary>
    public class WebView : Views.ViewGroup
    {
        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();

        public Dictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new Dictionary<string, Java.Lang.Object>();

        public string Url { get; private set; }

        public string Data { get; private set; }

        public List<string> EvaluatedScripts { get; } = new List<string>();

        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => JavascriptInterfaces[name] = obj;

        public void RemoveJavascriptInterface(string name) => JavascriptInterfaces.Remove(name);

        public void LoadUrl(string url) { Url = url; Data = null; }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Url = baseUrl;
            Data = data;
        }

        /// <summary>
        /// The callback is never called here. Android passes it the script's result.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback) => EvaluatedScripts.Add(script);
    }

    /// <summary>File extensions and MIME types.</summary>
    public class MimeTypeMap : Java.Lang.Object
    {
        static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["bmp"] = "image/bmp",
            ["webp"] = "image/webp", ["mp4"] = "video/mp4", ["3gp"] = "video/3gpp", ["mov"] = "video/quicktime",
            ["mp3"] = "audio/mpeg", ["aac"] = "audio/aac", ["m4a"] = "audio/mp4", ["wav"] = "audio/x-wav", ["amr"] = "audio/amr",
            ["pdf"] = "application/pdf", ["txt"] = "text/plain", ["html"] = "text/html", ["htm"] = "text/html",
            ["doc"] = "application/msword", ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xls"] = "application/vnd.ms-excel", ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ["ppt"] = "application/vnd.ms-powerpoint", ["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            ["zip"] = "application/zip", ["rar"] = "application/x-rar-compressed", ["apk"] = "application/vnd.android.package-archive",
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>
        /// Only the extensions listed above are known. Android's map knows many more.
        /// </summary>
        public string GetMimeTypeFromExtension(string extension) =>
            extension != null && Types.TryGetValue(extension.ToLowerInvariant(), out var t) ? t : null;

        public static string GetFileExtensionFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return "";
            var path = url.Split('#')[0].Split('?')[0];
            var name = path.Substring(path.LastIndexOf('/') + 1);
            var dot = name.LastIndexOf('.');
            return dot < 0 || name.Any(c => !(char.IsLetterOrDigit(c) || "_-.~!*'()%".Contains(c))) ? "" : name.Substring(dot + 1);
        }
    }
}

namespace Android.Opengl
{
    public static class GLES20 { }
}

namespace Android.Renderscripts
{
    public class RenderScript : Java.Lang.Object { }
}
