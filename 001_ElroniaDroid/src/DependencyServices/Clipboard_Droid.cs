using System;
using Android.Content;
using Plugin.CurrentActivity;
using Elronia.Interfaces;
using Elronia.Managers;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.Clipboard_Droid))]
namespace Elronia.Droid.DependencyServices
{
    /// <summary>
    /// The phone's clipboard: text as plain text, an image as the URI of its file.
    /// </summary>
    public class Clipboard_Droid : IClipboard
    {
        /// <summary>
        /// The clipboard is looked up again on every use through the current activity. The Get
        /// methods have no try, so a failure here reaches their caller.
        /// </summary>
        private static ClipboardManager Clipboard =>
            (ClipboardManager)CrossCurrentActivity.Current.Activity.ApplicationContext.GetSystemService(Context.ClipboardService);

        public void CopyTextToClipboard(string text)
        {
            try
            {
                Clipboard.PrimaryClip = ClipData.NewPlainText("text", text);
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("Clipboard_Droid - CopyTextToClipboard ERROR: " + e.Message);
            }
        }

        public void CopyImageToClipboard(string filePath)
        {
            try
            {
                var context = CrossCurrentActivity.Current.Activity.ApplicationContext;
                // "image" is only the clip's label. The content itself is a file: URI.
                Clipboard.PrimaryClip = ClipData.NewUri(context.ContentResolver, "image", Android.Net.Uri.FromFile(new Java.IO.File(filePath)));
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("Clipboard_Droid - CopyImageToClipboard ERROR: " + e.Message);
            }
        }

        public ClipboardContentType GetClipboardContentType()
        {
            var clip = Clipboard.PrimaryClip;
            if (clip == null || clip.ItemCount == 0)
            {
                return ClipboardContentType.Unsupported;
            }

            var item = clip.GetItemAt(0);
            // Text is checked before the URI, so a clip carrying both counts as text.
            if (item.Text != null)
            {
                return ClipboardContentType.Text;
            }

            // Only file: URIs count as image files, because GetImageFilePath turns the URI into a
            // local path. A content: URI is reported as unsupported.
            return item.Uri != null && item.Uri.ToString().StartsWith("file:") ? ClipboardContentType.ImageFile : ClipboardContentType.Unsupported;
        }

        public string GetText()
        {
            var clip = Clipboard.PrimaryClip;
            return clip != null && clip.ItemCount > 0 ? clip.GetItemAt(0).Text : null;
        }

        public string GetImageFilePath()
        {
            var clip = Clipboard.PrimaryClip;
            var uri = clip != null && clip.ItemCount > 0 ? clip.GetItemAt(0).Uri : null;
            return uri == null ? null : new System.Uri(uri.ToString()).LocalPath;
        }
    }
}
