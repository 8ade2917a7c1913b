/*
 * Adds to WebView a bindable UriFile string, null by default; its field is UriProperty while the
 * registered property name is "UriFile".
 */
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
	public class FileWebView : WebView
    {
		public static readonly BindableProperty UriProperty = BindableProperty.Create(propertyName: "UriFile",
																		returnType: typeof(string),
																		declaringType: typeof(FileWebView),
																		defaultValue: default(string));

		public string UriFile
		{
			get { return (string)GetValue(UriProperty); }
			set { SetValue(UriProperty, value); }
		}
    }
}
