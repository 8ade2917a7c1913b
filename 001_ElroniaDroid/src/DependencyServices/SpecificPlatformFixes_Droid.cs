/*
 * Android side of the shared platform-function interface: it closes the app, reads the window
 * background color, opens the full-screen image activity, checks the notification setting and
 * renders a round toolbar avatar to a PNG file. The avatar path runs from a source bitmap through
 * GetCircleBitmap into a fixed temp file, and that file's path comes back as the image source.
 * Members named for UWP do nothing here or return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Plugin.CurrentActivity;
using Elronia.CustomRenderers;
using Elronia.Droid.ImageGallery;
using Elronia.Interfaces;
using Elronia.Managers;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Point = Xamarin.Forms.Point;
using Environment = System.Environment;
using Path = System.IO.Path;
using Rect = Android.Graphics.Rect;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.SpecificPlatformFixes_Droid))]
namespace Elronia.Droid.DependencyServices
{
    public class SpecificPlatformFixes_Droid : ISpecificPlatformFunctions
    {
        public void CloseApp()
        {
            var activity = (Android.App.Activity) Forms.Context;
            // FinishAffinity closes this activity and every activity beneath it in the task that
            // shares its affinity.
            activity.FinishAffinity();
        }

        public Color GetWindowBackgroundColor()
        {
            try
            {
                var color = new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat
                    .GetColor(CrossCurrentActivity.Current.Activity.ApplicationContext, Resource.Color.windowbackground));
                // The channels of Android.Graphics.Color are bytes from 0 to 255, which matches
                // the integer overload of FromRgba.
                return Color.FromRgba(color.R, color.G, color.B, color.A);
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("SpecificPlatformFixes_Droid - GetWindowBackgroundColor ERROR: " + e.Message);
                // White is returned for any failure, after the error is logged.
                return Color.FromHex("#FFFFFF");
            }
        }

        public void OpenImageGallery(string bareJid, int chatImageId, string avatarFilePath = null)
        {
            var intent = new Intent(CrossCurrentActivity.Current.Activity, typeof(FullScreenViewActivity));
            intent.PutExtra("AvatarFilePath", avatarFilePath);
            intent.PutExtra("FromJidBare", bareJid);
            intent.PutExtra("ChatImageId", chatImageId);
            CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }

        public FileImageSource GetCircleToolbarImageSource(string filePath)
        {
            var fileName = "chattoolbartemp.png";

            // One fixed file is reused, and FileMode.Create below truncates it, so each call
            // overwrites the previous avatar.
            var tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), fileName);

            try
            {
                Bitmap bitmap;
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    // A null, empty or whitespace path selects the bundled default photo.
                    bitmap = GetPlaceholderBitmap();
                }
                else
                {
                    bitmap = GetOriginalBitmap(filePath);
                }

                var circleBitmap = GetCircleBitmap(bitmap);

                using (var os = new FileStream(tempPath, FileMode.Create, FileAccess.ReadWrite))
                {
                    // PNG is lossless, so the quality value of 100 has no effect on the output.
                    circleBitmap.Compress(Bitmap.CompressFormat.Png, 100, os);
                }

                // GetCircleBitmap has already recycled this bitmap's pixels on success, so Dispose
                // only releases the managed wrapper.
                bitmap.Dispose();
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("SpecificPlatformFixes_Droid - GetCircleToolbarImageSource ERROR: " +
                                        e.Message);
            }

            // This is returned even after a failure, so the image is whatever the file last held,
            // or missing if it was never written.
            return (FileImageSource)ImageSource.FromFile(tempPath);
        }

        private Bitmap GetPlaceholderBitmap()
        {
            return BitmapFactory
                .DecodeResource(CrossCurrentActivity.Current.Activity.ApplicationContext.Resources, Resource.Drawable.chat_user_photo_default);
        }

        private Bitmap GetOriginalBitmap(string filePath)
        {
            return Bitmap.CreateBitmap(40, 40, Bitmap.Config.Argb4444);
        }

        private Bitmap GetCircleBitmap(Bitmap bitmap)
        {
            try
            {
                var output = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb4444);
                var canvas = new Canvas(output);
                var paint = new Paint();
                var rect = new Rect(0, 0, bitmap.Width, bitmap.Height);
                var rectF = new RectF(rect);

                paint.AntiAlias = true;
                // Clearing the canvas to fully transparent keeps the area outside the oval
                // see-through.
                canvas.DrawARGB(0, 0, 0, 0);
                paint.Color = Android.Graphics.Color.Red;
                // The red oval serves only as an alpha mask, and its color never shows.
                canvas.DrawOval(rectF, paint);

                // SrcIn keeps source pixels only where the destination is opaque, which clips the
                // image to the oval; the oval is a circle when width equals height.
                paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
                canvas.DrawBitmap(bitmap, rect, rect, paint);

                paint.Color = Android.Graphics.Color.White;
                paint.StrokeWidth = 5;
                paint.SetStyle(Paint.Style.Stroke);
                // The 5-pixel stroke is centered on the oval's edge, which touches the bitmap
                // bounds, so about half of the stroke is clipped away.
                canvas.DrawOval(rectF, paint);

                // This frees the input's pixels, so callers must not draw from it afterwards.
                bitmap.Recycle();

                return output;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("SpecificPlatformFixes_Droid - GetCircleBitmap ERROR: " + e.Message);
            }

            // A blank 40 by 40 bitmap is the fallback when drawing fails.
            return Bitmap.CreateBitmap(40, 40, Bitmap.Config.Argb4444);
        }

        public void FixToolbarPlacement_UWP(Page page)
        {
        }

        public void ShowContextMenu_UWP(List<ContextMenuItem> items, Point point)
        {
        }

        public void OpenSettings()
        {
        }

        public void Share(string text)
        {
        }

        public bool AreNotificationsEnabled()
        {
            var areEnabled = global::AndroidX.Core.App.NotificationManagerCompat
                .From(CrossCurrentActivity.Current.Activity.ApplicationContext).AreNotificationsEnabled();
            return areEnabled;
        }

        public bool IsInstalledOutsideOfMainlandChina()
        {
            // A Play Store install is taken as the answer here.
            return Utils.IsInstalledFromGooglePlayStore;
        }

        public bool IsLaunchOnLoginEnabled_UWP()
        {
            return false;
        }

        public void SetLaunch_UWP()
        {
        }

        public bool HasApi_UWP(string apiType)
        {
            return false;
        }

        public void SetLaunchOnLogin_UWP()
        {
        }
    }
}
