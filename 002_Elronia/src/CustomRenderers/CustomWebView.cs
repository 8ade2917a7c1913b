using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Elronia.Managers;
using Elronia.Models.EventArgs;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    /// <summary>
    /// Web view that shows a file (Source) or an HTML page (HtmlSource) and talks to the page's
    /// script both ways. The platform renderer sets EvaluateJavaScript and EvaluateJavaScriptAsync
    /// so the app can run script in the page; the page posts messages back through the renderer's
    /// bridge (androidJavascriptBridge.postMessage), which calls HandleMessagePosted with the
    /// posted text: a JSON object {"Method": ..., "Data": ...}.
    /// </summary>
    public class CustomWebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(CustomWebView), null);
        public string Source { get { return (string)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }

        public static readonly BindableProperty HtmlSourceProperty = BindableProperty.Create(nameof(HtmlSource), typeof(HtmlWebViewSource), typeof(CustomWebView), null);
        public HtmlWebViewSource HtmlSource { get { return (HtmlWebViewSource)GetValue(HtmlSourceProperty); } set { SetValue(HtmlSourceProperty, value); } }

        public static readonly BindableProperty EvaluateJavaScriptProperty = BindableProperty.Create(nameof(EvaluateJavaScript), typeof(Action<string>), typeof(CustomWebView), null, BindingMode.OneWayToSource);
        public Action<string> EvaluateJavaScript { get { return (Action<string>)GetValue(EvaluateJavaScriptProperty); } set { SetValue(EvaluateJavaScriptProperty, value); } }

        public static readonly BindableProperty EvaluateJavaScriptAsyncProperty = BindableProperty.Create(nameof(EvaluateJavaScriptAsync), typeof(Func<string, Task<string>>), typeof(CustomWebView), null, BindingMode.OneWayToSource);
        public Func<string, Task<string>> EvaluateJavaScriptAsync { get { return (Func<string, Task<string>>)GetValue(EvaluateJavaScriptAsyncProperty); } set { SetValue(EvaluateJavaScriptAsyncProperty, value); } }

        public event EventHandler<CustomWebViewJSEventArgs> MessagePosted;

        /// <summary>
        /// Called with the text the page's script posted. Text that is not a JSON message object
        /// is logged and dropped.
        /// </summary>
        public void HandleMessagePosted(string data)
        {
            try
            {
                var args = JsonConvert.DeserializeObject<CustomWebViewJSEventArgs>(data);
                if (args == null)
                    return;

                MessagePosted?.Invoke(this, args);
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("CustomWebView - HandleMessagePosted ERROR: " + e.ToString());
            }
        }
    }
}
