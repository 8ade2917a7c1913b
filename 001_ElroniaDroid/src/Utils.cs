/*
 * Static Android helpers covering push registration hand-off, manifest metadata lookup, unit and
 * colour conversion, bitmap cropping and down-sampling, Google Play detection and navigation bar
 * size. Several members reach the app through CrossCurrentActivity and so depend on a current
 * activity being tracked. Several catch exceptions and fall back to a neutral value (empty string,
 * the original bitmap, sample size 1, false) instead of throwing.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Util;
using Android.Views;
using Android.Widget;
using Interfaces;
using Plugin.CurrentActivity;
using Elronia.Helpers;
using Elronia.Managers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Fragment = AndroidX.Fragment.App.Fragment;
using AndroidX.Core.Content;
using Android.Gms.Common;
using Plugin.Connectivity;
using Elronia.Models;

namespace Elronia.Droid
{
    public class Utils
    {
        // start activity result
        public static readonly int SELECT_PHOTOS_ACTIVITY_ID = 888;

        public static string META_DATAGCM_APP_ID => "gcm_app_id";

        /// <summary>
        /// The token and the FCM provider are set first, so they are already in place when the XMPP
        /// helper registers the device.
        /// </summary>
        public static void SendRegistrationToAppServer(string token)
        {
            PushNotificationManager.Instance.RegistrationId = token;
            PushNotificationManager.Instance.SetPushProviderName(PushProvider.FCM);
            App.XmppHelper.RegisterDeviceForPushNotifications();
        }

        public static string GetMetaDataValueByName(string metaDataName)
        {
            Bundle metaData = null;
            // Stays empty when the app info or its metadata bundle is missing, or on error.
            // Bundle.GetString can return null for an absent key.
            string result = string.Empty;
            try
            {
                Context context = CrossCurrentActivity.Current.Activity.ApplicationContext;
                ApplicationInfo ai = context.PackageManager.GetApplicationInfo(context.PackageName, PackageInfoFlags.MetaData);
                if (ai != null)
                {
                    metaData = ai.MetaData;
                }
                if (metaData != null)
                {
                    result = metaData.GetString(metaDataName);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"Utils - GetMetaDataValueByName ERROR: {e.Message}");
                return result;
            }
            return result;
        }

        public static float DipToPx(float dip)
        {
            // Adding 0.5 lets a caller that truncates to int round to the nearest pixel. Example:
            // 10 dip at density 2.625 gives 26.25 + 0.5 = 26.75.
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, dip, Resources.System.DisplayMetrics) + 0.5f;
        }

        public static int PxToDp(float px)
        {
            DisplayMetricsDensity dpi = Resources.System.DisplayMetrics.DensityDpi;
            // Density is dpi / 160 and the result is truncated. Example: 420 dpi gives 2.625, so
            // 100 px becomes 38 dp.
            return (int)(px / ((int)dpi / 160f));
        }

        public static Android.Graphics.Color XamarinColorToAndroidColor(Xamarin.Forms.Color color)
        {
            // Forms components range from 0 to 1; scaling by 255 and truncating gives 0 to 255, so
            // 0.5 becomes 127.
            return Android.Graphics.Color.Argb((int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
        }

        /// <summary>
        /// Returns the largest centred square. Example: 800×600 starts at x = 400 − 300 = 100 and
        /// takes 600×600.
        /// </summary>
        public static Bitmap CropBitmapCenter(Bitmap bitmap)
        {
            try
            {
                if (bitmap.Width >= bitmap.Height)
                {
                    return Bitmap.CreateBitmap(
                        bitmap,
                        bitmap.Width / 2 - bitmap.Height / 2,
                        0,
                        bitmap.Height,
                        bitmap.Height
                    );
                }
                else
                {
                    return Bitmap.CreateBitmap(
                    bitmap,
                    0,
                    bitmap.Height / 2 - bitmap.Width / 2,
                    bitmap.Width,
                    bitmap.Width
                    );
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"Utils - CropBitmapCenter ERROR: {e.Message}");
                // On failure the uncropped bitmap is returned.
                return bitmap;
            }
        }

        /// <summary>
        /// Picks a power-of-two sample size from the bounds in options, doubling while half the
        /// image divided by the size still meets both targets. Example: 4000×3000 into 1000×750 has
        /// halves of 2000×1500, which pass at 1 and 2 and fail at 4, so the result is 4 and
        /// decoding gives 1000×750.
        /// </summary>
        public static int CalculateInSampleSize(BitmapFactory.Options options, int targetWidth, int targetHeight)
        {
            int inSampleSize = 1;
            try
            {
                // An image already within both targets keeps sample size 1.
                if (options.OutHeight > targetHeight || options.OutWidth > targetWidth)
                {
                    int halfHeight = options.OutHeight / 2;
                    int halfWidth = options.OutWidth / 2;

                    while (halfHeight / inSampleSize >= targetHeight && halfWidth / inSampleSize >= targetWidth)
                    {
                        inSampleSize *= 2;
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"Utils- CalculateInSampleSize ERROR: {e.Message}");
            }
            return inSampleSize;
        }

        public static bool IsGooglePlayServicesAvailable
        {
            get
            {
                try
                {
                    // Only ConnectionResult.Success counts; any other status, such as an update
                    // being required, is treated as unavailable.
                    return GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(CrossCurrentActivity.Current.Activity) == ConnectionResult.Success;
                }
                catch (Exception e)
                {
                }
                return false;
            }
        }

        public static bool IsInstalledFromGooglePlayStore
        {
            get
            {
                try
                {
                    var appInfo = CrossCurrentActivity.Current.Activity.ApplicationContext.PackageManager.GetApplicationInfo(CrossCurrentActivity.Current.Activity.ApplicationContext.PackageName, 0);
                    String installer = CrossCurrentActivity.Current.Activity.ApplicationContext.PackageManager.GetInstallerPackageName(appInfo.PackageName);
                    // A blank installer name counts as not from the Play Store.
                    // com.android.vending is the Play Store's package name.
                    if (string.IsNullOrWhiteSpace(installer))
                    {
                        return false;
                    }

                    //check if installer equals to com.android.vending
                    if (installer.Equals("com.android.vending"))
                    {
                        // PLAY
                        return true;
                    }

                    // NON PLAY
                    return false;
                }
                catch (Exception e)
                {
                    LogManager.Instance.Log($"Utils - IsInstalledFromGooglePlayStore ERROR: {e.Message}");
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the system navigation bar size in pixels, or 0 when the device reports a
        /// permanent menu key or a hardware Back key, which is taken as having no on-screen bar.
        /// </summary>
        public static int GetNavBarHeight(Context c)
        {
            int result = 0;
            bool hasMenuKey = ViewConfiguration.Get(c).HasPermanentMenuKey;
            bool hasBackKey = KeyCharacterMap.DeviceHasKey(Keycode.Back);

            if (!hasMenuKey && !hasBackKey)
            {
                //The device has a navigation bar
                Resources resources = c.Resources;

                Android.Content.Res.Orientation orientation = resources.Configuration.Orientation;
                int resourceId;

                // On large screens the landscape bar height is read. On smaller screens landscape
                // reads navigation_bar_width, the size of a bar placed at the side.
                if ((c.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask) >= ScreenLayout.SizeLarge)
                {
                    resourceId = resources.GetIdentifier(orientation == Android.Content.Res.Orientation.Portrait ? "navigation_bar_height" : "navigation_bar_height_landscape", "dimen", "android");
                }
                else
                {
                    resourceId = resources.GetIdentifier(orientation == Android.Content.Res.Orientation.Portrait ? "navigation_bar_height" : "navigation_bar_width", "dimen", "android");
                }

                // GetIdentifier returns 0 when the system resource does not exist, which leaves
                // the result at 0.
                if (resourceId > 0)
                {
                    result = resources.GetDimensionPixelSize(resourceId);
                }
            }

            return result;
        }
    }
}
