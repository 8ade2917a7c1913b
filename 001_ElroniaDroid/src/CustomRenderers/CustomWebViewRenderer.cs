/*
 * Renders the shared CustomWebView as an Android WebView and handles scripting in both directions.
 * When an element attaches, the renderer creates the WebView and registers a JavascriptBridge
 * under the name androidJavascriptBridge. It also assigns its EvaluateJavaScript methods to the
 * element's delegates, so shared code can run scripts in the page. Page scripts call postMessage
 * on the bridge, which forwards the string to the element's HandleMessagePosted. HtmlSource is
 * loaded when the element attaches and again whenever that property changes.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Android.Webkit;
using Java.Interop;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Elronia.CustomRenderers;
using Elronia.Droid.CustomRenderers;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(Elronia.CustomRenderers.CustomWebView), typeof(CustomWebViewRenderer))]
namespace Elronia.Droid.CustomRenderers
{
    public class CustomWebViewRenderer : ViewRenderer<CustomWebView, WebView>
    {
        CustomWebView _element;
        WebView _webView;

        public CustomWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomWebView> e)
        {
            base.OnElementChanged(e);

            try
            {
                // Runs only when an element attaches; a null NewElement leaves the existing
                // WebView and delegates as they are.
                if (e.NewElement != null)
                {
                    _element = e.NewElement;

                    _webView = new WebView(Context);
                    _webView.Settings.JavaScriptEnabled = true;
                    _webView.Settings.AllowFileAccess = true;
                    _webView.Settings.AllowFileAccessFromFileURLs = false;
                    _webView.Settings.AllowUniversalAccessFromFileURLs = false;
                    // Page scripts call window.androidJavascriptBridge.postMessage(data) to reach
                    // JavascriptBridge.PostMessage.
                    _webView.AddJavascriptInterface(new JavascriptBridge(this), "androidJavascriptBridge");

                    SetNativeControl(_webView);

                    // Shared code runs scripts through these delegates, which route into this
                    // renderer's WebView.
                    _element.EvaluateJavaScript = new Action<string>(EvaluateJavaScript);
                    _element.EvaluateJavaScriptAsync = new Func<string, Task<string>>(EvaluateJavaScriptAsync);

                    if (!String.IsNullOrWhiteSpace(_element.Source))
                    {
                        UpdateSource();
                    }

                    if (_element.HtmlSource != null)
                    {
                        UpdateHtmlSource();
                    }
                }
            }
            catch (Exception e2)
            {
                Elronia.Managers.LogManager.Instance.Log("CustomWebViewRenderer - OnElementChanged ERROR: " + e2);
            }
        }

        /// <summary>
        /// Only Source and HtmlSource changes are handled; other properties fall through to the
        /// base renderer.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            try
            {
                if (e.PropertyName == nameof(CustomWebView.Source))
                {
                    UpdateSource();
                }
                else if (e.PropertyName == nameof(CustomWebView.HtmlSource))
                {
                    UpdateHtmlSource();
                }
            }
            catch (Exception e2)
            {
                Elronia.Managers.LogManager.Instance.Log("CustomWebViewRenderer - OnElementPropertyChanged ERROR: " + e2);
            }
        }

        protected void UpdateSource()
        {
            try
            {
                var fileName = Path.GetFileName(_element.Source);
                var extension = Path.GetExtension(_element.Source);
            }
            catch (Exception e2)
            {
                Elronia.Managers.LogManager.Instance.Log("CustomWebViewRenderer - UpdateSource ERROR: " + e2);
            }
        }

        protected void UpdateHtmlSource()
        {
            try
            {
                if ((_element == null) || (_element.HtmlSource == null))
                {
                    return;
                }

                // A null MIME type makes WebView treat the data as text/html. Relative links in
                // the HTML resolve against BaseUrl.
                _webView.LoadDataWithBaseURL(_element.HtmlSource.BaseUrl, _element.HtmlSource.Html, null, "UTF-8", null);
            }
            catch (Exception e)
            {
                Elronia.Managers.LogManager.Instance.Log("CustomWebViewRenderer - UpdateHtmlSource ERROR: " + e);
            }
        }

        protected void EvaluateJavaScript(string js)
        {
            try
            {
                // The null callback discards the script's result, so this call does not wait for
                // the script.
                _webView.EvaluateJavascript(js, null);
            }
            catch (Exception e)
            {
                Elronia.Managers.LogManager.Instance.Log("CustomWebViewRenderer - EvaluateJavaScript ERROR: " + e);
            }
        }

        /// <summary>
        /// Resolves to an empty string on both paths, since the script runs with no result
        /// callback.
        /// </summary>
        protected async Task<string> EvaluateJavaScriptAsync(string js)
        {
            try
            {
                _webView.EvaluateJavascript(js, null);
                return String.Empty;
            }
            catch (Exception e)
            {
                Elronia.Managers.LogManager.Instance.Log("CustomWebViewRenderer - EvaluateJavaScriptAsync ERROR: " + e);
                return String.Empty;
            }
        }
    }

    /// <summary>
    /// Exposed to page scripts as a Java object. It holds the renderer through a WeakReference, so
    /// the WebView keeping the bridge does not keep the renderer alive.
    /// </summary>
    public class JavascriptBridge : Java.Lang.Object
    {
        private readonly WeakReference<CustomWebViewRenderer> customWebViewRenderer;

        public JavascriptBridge(CustomWebViewRenderer renderer)
        {
            this.customWebViewRenderer = new WeakReference<CustomWebViewRenderer>(renderer);
        }

        /// <summary>
        /// JavascriptInterface makes the method callable from page scripts, and Export gives it the
        /// Java name postMessage. WebView invokes such methods on a background thread, not the UI
        /// thread.
        /// </summary>
        [JavascriptInterface]
        [Export("postMessage")]
        public void PostMessage(String data)
        {
            CustomWebViewRenderer renderer;
            if (customWebViewRenderer != null && customWebViewRenderer.TryGetTarget(out renderer))
                renderer.Element.HandleMessagePosted(data);
        }
    }
}
