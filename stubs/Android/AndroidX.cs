// Stands in for AndroidX (Xamarin.AndroidX.*): the AppCompat activity, toolbar and search view, notifications,
// ContextCompat, FileProvider, Fragment and the ViewPager, with the members that 001_ElroniaDroid calls.
using System;
using System.IO;
using Android;
using Android.Content;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity { }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public Menu Menu { get; } = new Menu();

        public string Title { get; set; }

        public string Subtitle { get; set; }

        public int SubtitleTextAppearance { get; private set; }

        public void InflateMenu(int resId) => Menu.Inflate(Context, resId);

        public void SetSubtitleTextAppearance(Context context, int resId) => SubtitleTextAppearance = resId;
    }

    public class SearchView : ViewGroup
    {
        public SearchView(Context context) : base(context) { }

        public string Query { get; private set; } = "";

        public string QueryHint { get; set; }

        public int MaxWidth { get; set; }

        public bool IsIconified { get; private set; } = true;

        public void OnActionViewExpanded() => IsIconified = false;

        /// <summary>Sets the query text (as typing does), and submits it when asked.</summary>
        public void SetQuery(string query, bool submit)
        {
            Query = query ?? "";
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, Query));
            if (submit) QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(true, Query));
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Android.App.Notification _n = new Android.App.Notification();

            public Builder(Context context) { }

            public Builder(Context context, string channelId) { _n.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { _n.Title = title; return this; }

            public Builder SetContentText(string text) { _n.Text = text; return this; }

            public Builder SetContentIntent(Android.App.PendingIntent intent) { _n.ContentIntent = intent; return this; }

            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }

            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }

            public Android.App.Notification Build() => _n;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>Notifications are on unless the user refused them.</summary>
        public bool AreNotificationsEnabled() => Elronia.Stubs.PhoneHost.Permission("Notifications") != false;
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => (int)context.Resources.GetColor(id, context.Theme);
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>A content URI for a file of the app, under the authority of its provider.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            // Here only a missing file throws, and the URI carries the path. AndroidX maps the
            // file through the provider's configured paths and throws when no root holds it,
            // whether or not the file exists.
            if (!file.Exists()) throw new ArgumentException("Failed to find configured root that contains " + file.Path);
            return Android.Net.Uri.Parse("content://" + authority + "/files/" + Uri.EscapeDataString(Path.GetFileName(file.Path)) +
                "?path=" + Uri.EscapeDataString(file.AbsolutePath));
        }
    }
}

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object { }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) =>
            throw new NotSupportedException("Required method InstantiateItem was not overridden");

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) =>
            throw new NotSupportedException("Required method DestroyItem was not overridden");
    }

    /// <summary>Pages through the views of its adapter; it holds the current page and the ones beside it.</summary>
    public class ViewPager : ViewGroup
    {
        readonly System.Collections.Generic.Dictionary<int, Java.Lang.Object> _pages = new System.Collections.Generic.Dictionary<int, Java.Lang.Object>();
        PagerAdapter _adapter;
        int _current;

        public ViewPager(Context context) : base(context) { }

        public ViewPager(Context context, Android.Util.IAttributeSet attrs) : base(context) { }

        public int OffscreenPageLimit { get; set; } = 1;

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                foreach (var p in _pages) _adapter?.DestroyItem(this, p.Key, p.Value);
                _pages.Clear();
                _adapter = value;
                Populate();
            }
        }

        public int CurrentItem
        {
            get => _current;
            // Nothing is clamped here; Android's ViewPager keeps the item between 0 and the page
            // count minus one.
            set { _current = value; Populate(); }
        }

        void Populate()
        {
            if (_adapter == null) return;
            int from = Math.Max(0, _current - OffscreenPageLimit), to = Math.Min(_adapter.Count - 1, _current + OffscreenPageLimit);
            foreach (var p in new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, Java.Lang.Object>>(_pages))
                if (p.Key < from || p.Key > to)
                {
                    _adapter.DestroyItem(this, p.Key, p.Value);
                    _pages.Remove(p.Key);
                }
            for (int i = from; i <= to; i++)
                if (!_pages.ContainsKey(i)) _pages[i] = _adapter.InstantiateItem(this, i);
        }

        protected virtual bool CanScroll(View v, bool checkV, int dx, int x, int y) => false;
    }
}
