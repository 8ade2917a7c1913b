using System;
using Android.Webkit;
using Java.Interop;

namespace Elronia.Droid.CustomRenderers
{
    /// <summary>
    /// The "jsBridge" object of a HybridWebView's page: its script calls
    /// jsBridge.invokeAction(data), which raises the element's ActionInvoked.
    /// </summary>
    public class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// A weak reference lets the renderer be collected while the Java side still holds the
        /// bridge.
        /// </summary>
        private readonly WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;

        public JSBridge(HybridWebViewRenderer renderer)
        {
            hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(renderer);
        }

        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {
            HybridWebViewRenderer renderer;
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out renderer))
                renderer.Element?.InvokeAction(data);
        }
    }
}
