/*
 * Renders a send button as HTML inside a custom web view and turns messages posted from its script
 * into .NET events. The constructor reads an embedded HTML resource, fills the {{{PLATFORM}}} and
 * {{{ICON}}} placeholders, and sets the result as the source, with a base URL from the IFileIO
 * service. Posted ERROR messages are logged, and SEND_CLICKED raises SendMessageButtonClicked on
 * the main thread.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Elronia.CustomRenderers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Xamarin.Forms;

namespace Elronia.Templates
{
    public class SendMessageButtonWebView: CustomWebView
    {
        string _platform;
        
        public event EventHandler<System.EventArgs> SendMessageButtonClicked;

        public SendMessageButtonWebView(string icon, string platform)
        {
            _platform = platform;
            try
            {
                var assembly = typeof(SendMessageButtonWebView).GetTypeInfo().Assembly;
                string html = string.Empty;
                using (Stream stream = assembly.GetManifestResourceStream($"Vellaren.sendmessagebutton.html"))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        html = reader.ReadToEnd();
                    }
                }

                var htmlSource = new HtmlWebViewSource();
                // Relative references inside the HTML resolve against this base URL.
                htmlSource.BaseUrl = DependencyService.Get<IFileIO>().GetBaseUrl();

                htmlSource.Html = html.Replace("{{{PLATFORM}}}", Device.RuntimePlatform).Replace("{{{ICON}}}", icon);

                // Subscribed before HtmlSource is assigned, so the handler is already in place
                // when the page starts posting.
                this.MessagePosted += _HandleMessagePosted;
                this.HorizontalOptions = LayoutOptions.FillAndExpand;
                this.VerticalOptions = LayoutOptions.FillAndExpand;
                this.HtmlSource = htmlSource;
            }
            catch (Exception e)
            {
                // A failure in any step, such as a missing resource making the reader throw, is
                // only logged, and the view is then left without an HtmlSource.
                LogManager.Instance.Log("SendMessageButtonWebView - Constructor ERROR: " + e.ToString());
            }
        }

        private void _HandleMessagePosted(object sender, CustomWebViewJSEventArgs e)
        {
            try
            {
                switch (e.Method)
                {
                    case "ERROR":
                        // The payload is JSON, so a string arrives quoted and is deserialised
                        // before logging.
                        var error = JsonConvert.DeserializeObject<string>(e.Data);
                        LogManager.Instance.Log(error);
                        break;
                    case "SEND_CLICKED":
                        // Subscribers receive null event args and run on the main thread. Method
                        // names other than these two are ignored.
                        Device.BeginInvokeOnMainThread(() => {
                            SendMessageButtonClicked?.Invoke(this, null);
                        });

                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SendMessageButtonWebView - HandleMessagePosted ERROR: " + ex.ToString());
            }
        }
    }
}
