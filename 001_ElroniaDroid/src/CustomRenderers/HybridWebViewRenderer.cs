/*
 * Hosts a HybridWebView in a native Android WebView with JavaScript enabled, and exposes a
 * JSBridge object to page scripts under the name jsBridge. The native view is built and configured
 * only on the first element change. Later changes move the bridge from the old element to the new
 * one, and both element changes and Source property changes load Source as HTML.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Elronia.CustomRenderers;
using Elronia.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]
namespace Elronia.Droid.CustomRenderers
{
	public class HybridWebViewRenderer : ViewRenderer<HybridWebView, Android.Webkit.WebView>
	{
		/// <summary>
		/// Script text that defines invokeCSharpAction as a call to the bridge's invokeAction.
		/// </summary>
		private const string JavaScriptFunction = "function invokeCSharpAction(data){jsBridge.invokeAction(data);}";

		private HybridWebView element;

		public HybridWebViewRenderer(Context context) : base(context)
		{
			
		}

		protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
		{
			// The element is cached so that OnElementPropertyChanged can read Source from it
			// later.
			element = Element;
			base.OnElementChanged(e);

			if (Control == null)
			{
				Android.Webkit.WebView webView = new Android.Webkit.WebView(Context);
				webView.Settings.JavaScriptEnabled = true;

				// After SetNativeControl, Control refers to webView, so the settings below apply
				// to that same view.
				SetNativeControl(webView);

				Control.Settings.BuiltInZoomControls = true;
				Control.Settings.DisplayZoomControls = false;
				Control.Settings.LoadWithOverviewMode = true;
				Control.Settings.UseWideViewPort = true;
				Control.Settings.AllowFileAccess = true;
				Control.Settings.AllowFileAccessFromFileURLs = false;
				Control.Settings.AllowUniversalAccessFromFileURLs = false;
				Control.Settings.DomStorageEnabled = true;
				Control.Settings.EnableSmoothTransition();
				SetBackgroundColor(Android.Graphics.Color.Black);
				Control.SetBackgroundColor(Android.Graphics.Color.Black);

			}
			if (e.OldElement != null)
			{
				// The bridge name is removed before the old element's Cleanup, so scripts can no
				// longer reach it through jsBridge.
				Control.RemoveJavascriptInterface("jsBridge");

				((HybridWebView)e.OldElement).Cleanup();
			}

			if (e.NewElement != null)
			{
				Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
				if (!string.IsNullOrWhiteSpace(e.NewElement.Source))
				{
					// Source is loaded as inline HTML rather than navigated to as a URL; a null,
					// empty or whitespace-only Source leaves the current content in place.
					Control.LoadDataWithBaseURL(null, e.NewElement.Source, "text/html", "UTF-8", null);
				}
			}
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == HybridWebView.SourceProperty.PropertyName && !string.IsNullOrWhiteSpace(element.Source))
               
			{
                Control.LoadDataWithBaseURL(null, element.Source, "text/html", "UTF-8", null);
			}
		}

		private void InjectJS(string script)
		{
			if (Control != null)
			{
				// Runs the script by loading a javascript: URL; nothing happens while the native
				// control does not yet exist.
				Control.LoadUrl(string.Format("javascript: {0}", script));
			}
		}
	}
}
