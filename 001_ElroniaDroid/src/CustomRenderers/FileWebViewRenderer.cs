/*
 * Renders a FileWebView by loading its UriFile into the native web view each time a new element is
 * attached, with file access from file URLs switched off.
 */
using Android.Content;
using Elronia.CustomRenderers;
using Elronia.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(FileWebView), typeof(FileWebViewRenderer))]
namespace Elronia.Droid.CustomRenderers
{
    public class FileWebViewRenderer: WebViewRenderer
    {

        public FileWebViewRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var element =  Element as FileWebView;
               
                Control.Settings.AllowFileAccessFromFileURLs = false;
                // UriFile serves as the format string and its URL-decoded form as argument {0}; a
                // UriFile without a placeholder is loaded unchanged.
                Control.LoadUrl(string.Format(element.UriFile, System.Net.WebUtility.UrlDecode(element.UriFile)));
            }
        }
    }
}
