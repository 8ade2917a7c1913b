namespace Elronia.Models.EventArgs
{
    /// <summary>
    /// Raised when a web view scrolls, giving its new vertical offset.
    /// </summary>
    public class WebViewScrollEventArgs : System.EventArgs
    {
        public int NewY { get; set; }
    }
}
