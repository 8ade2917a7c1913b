using System;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    /// <summary>
    /// Web view that shows the HTML text in Source. The page's script calls
    /// invokeCSharpAction(data); the renderer's bridge hands the data to InvokeAction, which raises
    /// ActionInvoked. Cleanup drops the subscribers when the renderer lets go of the element.
    /// </summary>
    public class HybridWebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(HybridWebView), null);
        public string Source { get { return (string)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }

        public event EventHandler<string> ActionInvoked;

        public void InvokeAction(string data)
        {
            ActionInvoked?.Invoke(this, data);
        }

        public void Cleanup()
        {
            ActionInvoked = null;
        }
    }
}
