using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Elronia.Droid.CustomRenderers;
using Elronia.Droid.Helpers;
using Elronia.Helpers;
using Interfaces.PushNotification;
using Elronia.Managers;
using Elronia.Managers.EmailManagers;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Elronia.Droid
{
    /// <summary>
    /// The activity that Android launches: it sets up the plug-ins and Forms, hands the screen sizes
    /// to the app, starts push notifications, the map helper and the new-mail timer, and loads the
    /// app. Its toolbar, window and keyboard listener are shared with the renderers and services.
    /// </summary>
    [Activity(Label = "ElroNia", Icon = "@drawable/ico", Theme = "@style/MainTheme", MainLauncher = true,
        LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity Current { get; private set; }

        public static Toolbar ToolBar { get; private set; }

        public static Window CurrentWindow { get; private set; }

        public static KeyboardLayoutListener LayoutListener { get; } = new KeyboardLayoutListener();

        protected override void OnCreate(Bundle bundle)
        {
            Current = this;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            CrossCurrentActivity.Current.Init(this, bundle);
            TagEntryRenderer.Init();
            Forms.Init(this, bundle);

            CurrentWindow = Window;
            ToolBar = FindViewById<Toolbar>(Resource.Id.toolbar);
            Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(LayoutListener);

            var app = new App();
            SetScreenDimensions(app);
            LoadApplication(app);

            try
            {
                DependencyService.Get<IPushNotification>().InitializePushNotifications();
                GoogleMapHelper.Initialize();
                EmailMessageManager.Instance.RegisterTimerToUpdateNewEmail();
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("MainActivity - OnCreate ERROR: " + e.Message);
            }
        }

        /// <summary>
        /// The photos chosen in the gallery opened by MediaService_Droid go to the open chat.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == Utils.SELECT_PHOTOS_ACTIVITY_ID)
            {
                new SelectPhotosHelper().HandleImageGallerySelection(resultCode, data);
            }
        }

        /// <summary>
        /// Screen, status bar and navigation bar sizes, in device-independent units and in pixels.
        /// </summary>
        private void SetScreenDimensions(App app)
        {
            var metrics = Resources.DisplayMetrics;
            double density = metrics.Density;
            int statusBarHeightPx = DimensionPixelSize("status_bar_height");
            int navBarHeightPx = DimensionPixelSize("navigation_bar_height");
            app.SetScreenDimensions(density, metrics.WidthPixels / density, metrics.HeightPixels / density,
                metrics.WidthPixels, metrics.HeightPixels, statusBarHeightPx / density, statusBarHeightPx,
                navBarHeightPx / density, navBarHeightPx);
        }

        private int DimensionPixelSize(string name)
        {
            int resourceId = Resources.GetIdentifier(name, "dimen", "android");
            return resourceId > 0 ? Resources.GetDimensionPixelSize(resourceId) : 0;
        }

        /// <summary>
        /// Tells the soft keyboard's opening and closing from the window's visible frame: Showing
        /// with the keyboard's height (device-independent units) when the frame shrinks by more
        /// than 15% of the screen, Hiding when it grows back.
        /// </summary>
        public class KeyboardLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            private bool _isShowing;

            public event EventHandler<double> Showing;

            public event EventHandler<EventArgs> Hiding;

            public void OnGlobalLayout()
            {
                var root = CurrentWindow?.DecorView;
                if (root == null)
                {
                    return;
                }

                var visible = new Android.Graphics.Rect();
                root.GetWindowVisibleDisplayFrame(visible);
                int keyboardHeight = root.Height - visible.Bottom;
                if (keyboardHeight > root.Height * 0.15)
                {
                    _isShowing = true;
                    Showing?.Invoke(this, keyboardHeight / (double)root.Resources.DisplayMetrics.Density);
                }
                else if (_isShowing)
                {
                    _isShowing = false;
                    Hiding?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
