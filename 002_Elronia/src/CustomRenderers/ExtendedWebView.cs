/*
 * Extends WebView with bindable values (Uri, IsPdf, ZoomToFit, DisableScroll, a WebPageTitle
 * string and an EvaluateJavaScript delegate) and passes scroll notifications from HandleScroll on
 * to the OnScroll event. Each value is only stored through the bindable property system here, and
 * no code in this class reads or acts on them, so their effect depends on whatever consumes this
 * view.
 */
using System;
using System.Threading.Tasks;
using Elronia.Models.EventArgs;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
	public class ExtendedWebView : WebView
    {
		// URL Property
		public static readonly BindableProperty UriProperty = BindableProperty.Create(propertyName: "Uri",
																		returnType: typeof(string),
																		declaringType: typeof(ExtendedWebView),
																		defaultValue: default(string));

		/// <summary>
		/// Kept apart from WebView.Source and null by default; setting it changes nothing else in
		/// this class.
		/// </summary>
		public string Uri
		{
			get { return (string)GetValue(UriProperty); }
			set { SetValue(UriProperty, value); }
		}


		// IsPdf Property
		public static readonly BindableProperty PdfProperty = BindableProperty.Create(propertyName: "IsPdf",
																		returnType: typeof(bool),
																		declaringType: typeof(ExtendedWebView),
																		defaultValue: default(bool));

		public bool IsPdf
		{
			get { return (bool)GetValue(PdfProperty); }
			set { SetValue(PdfProperty, value); }
		}


		// Fit to Page Property
		public static readonly BindableProperty ZoomToFitProperty =
			BindableProperty.Create(propertyName: "ZoomToFit",
									returnType: typeof(bool),
									declaringType: typeof(ExtendedWebView),
									defaultValue: default(bool));

		public bool ZoomToFit
		{
			get { return (bool)GetValue(ZoomToFitProperty); }
			set { SetValue(ZoomToFitProperty, value); }
		}


		// Javascript Function Call
		public static BindableProperty EvaluateJavaScriptProperty = BindableProperty.Create(propertyName: "EvaluateJavaScript",
																							returnType: typeof(Func<string, Task<string>>),
																							declaringType: typeof(ExtendedWebView),
																							defaultValue: default(Func<string, Task<string>>),
																							defaultBindingMode: BindingMode.OneWayToSource);

		/// <summary>
		/// Registered as OneWayToSource, so a delegate assigned on this view is pushed to the bound
		/// source, giving a view model a function that takes script text and returns a string task.
		/// It stays null until something assigns it.
		/// </summary>
		public Func<string, Task<string>> EvaluateJavaScript
		{
			get { return (Func<string, Task<string>>)GetValue(EvaluateJavaScriptProperty); }
			set { SetValue(EvaluateJavaScriptProperty, value); }
		}


		// Webview Title
		public static readonly BindableProperty WebPageTitleProperty = BindableProperty.Create(propertyName: "WebPageTitle",
																		returnType: typeof(string),
																		declaringType: typeof(ExtendedWebView),
																		defaultValue: string.Empty);

		/// <summary>
		/// Defaults to an empty string rather than null, unlike Uri, so it can be read before any
		/// title is set without a null check.
		/// </summary>
		public string WebPageTitle
		{
			get { return (string)GetValue(WebPageTitleProperty); }
			set { SetValue(WebPageTitleProperty, value); }
		}


		// Scroll event
		public event EventHandler<WebViewScrollEventArgs> OnScroll;
        /// <summary>
        /// Raises OnScroll with this view as sender and the given args unchanged; with no handler
        /// attached, the null-conditional call does nothing.
        /// </summary>
        public void HandleScroll(WebViewScrollEventArgs args)
        {
            OnScroll?.Invoke(this, args);
        }

        //disable scroll
        public static readonly BindableProperty DisableScrollProperty =
            BindableProperty.Create(propertyName: "DisableScroll",
                                    returnType: typeof(bool),
                                    declaringType: typeof(ExtendedWebView),
                                    defaultValue: default(bool));

        public bool DisableScroll
        {
            get { return (bool)GetValue(DisableScrollProperty); }
            set { SetValue(DisableScrollProperty, value); }
        }
    }
}
