using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    /// <summary>
    /// View model for a GIF from a chat, shown animated in a web view: from the file on the phone
    /// when it is there, else from the server (and then saved for the next time). A tap on the
    /// page closes it.
    /// </summary>
    public class ViewGifViewModel : BaseViewModel
    {
        /// <summary>
        /// Messages the page's script posts.
        /// </summary>
        const string METHOD_CLOSE = "CLOSE";
        const string METHOD_ERROR = "ERROR";

        readonly ChatImage _chatImage;
        Func<string, Task<string>> _evaluateJavascript;
        bool _isShowingLocalFile;
        /// <summary>
        /// Every tap posts CLOSE; only the first one pops the modal page.
        /// </summary>
        bool _isClosing;

        public ViewGifViewModel(ChatImage chatImage)
        {
            _chatImage = chatImage;
        }

        /// <summary>
        /// The page that shows the GIF centred on black. Its showGif(src) swaps the picture.
        /// </summary>
        public HtmlWebViewSource GetSource()
        {
            var source = new HtmlWebViewSource();
            try
            {
                string src;
                var fileIO = DependencyService.Get<IFileIO>();
                string filePath = GetFullImageFilePath();
                if (!string.IsNullOrWhiteSpace(filePath) && fileIO != null && fileIO.DoesFileExist(filePath))
                {
                    _isShowingLocalFile = true;
                    src = new Uri(filePath).AbsoluteUri;
                }
                else
                {
                    _isShowingLocalFile = false;
                    src = GetImageUrl();
                    // The server copy is shown now, and the download is started so that a later
                    // visit finds the file.
                    _chatImage.DownloadImage();
                }

                // Null when no IFileIO is registered.
                source.BaseUrl = fileIO?.GetBaseUrl();
                // Messages are JSON with Method and Data, matching METHOD_CLOSE and METHOD_ERROR.
                // Each one goes to whichever bridge the web view exposes and is dropped when there
                // is none.
                source.Html =
                    "<!DOCTYPE html><html><head><meta charset=\"utf-8\">" +
                    "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">" +
                    "<style>html,body{margin:0;height:100%;background:#000;}" +
                    "body{display:flex;align-items:center;justify-content:center;}" +
                    "img{max-width:100%;max-height:100%;}</style></head><body>" +
                    "<img id=\"gif\" src=\"" + WebUtility.HtmlEncode(src) + "\">" +
                    "<script>" +
                    "function post(method,data){var m=JSON.stringify({Method:method,Data:data});" +
                    "if(window.androidJavascriptBridge){window.androidJavascriptBridge.postMessage(m);}" +
                    "else if(window.webkit&&window.webkit.messageHandlers&&window.webkit.messageHandlers.invokeAction){window.webkit.messageHandlers.invokeAction.postMessage(m);}" +
                    "else if(window.external&&window.external.notify){window.external.notify(m);}}" +
                    "function showGif(src){document.getElementById('gif').src=src;}" +
                    "document.getElementById('gif').onerror=function(){post('" + METHOD_ERROR + "',this.src);};" +
                    "document.body.addEventListener('click',function(){post('" + METHOD_CLOSE + "','');});" +
                    "</script></body></html>";
            }
            catch (Exception ex)
            {
                // On failure the source has no HTML and the page stays blank.
                LogManager.Instance.Log("ViewGifViewModel - GetSource ERROR: " + ex.ToString());
            }

            return source;
        }

        public void SetEvaluateJavascriptMethod(Func<string, Task<string>> evaluateJavascript)
        {
            _evaluateJavascript = evaluateJavascript;
        }

        public void HandleMessagePosted(object sender, CustomWebViewJSEventArgs e)
        {
            try
            {
                switch (e?.Method)
                {
                    case METHOD_CLOSE:
                        Close();
                        break;

                    case METHOD_ERROR:
                        LogManager.Instance.Log("ViewGifViewModel - the GIF could not be shown: " + e.Data);
                        // A saved file that cannot be read is replaced by the copy on the server.
                        if (_isShowingLocalFile && _evaluateJavascript != null)
                        {
                            // Cleared first, so an error from the server copy does not cause
                            // another retry.
                            _isShowingLocalFile = false;
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // SerializeObject turns the URL into a quoted, escaped JavaScript
                                // string literal, so quotes inside it cannot end the call.
                                await _evaluateJavascript("showGif(" + JsonConvert.SerializeObject(GetImageUrl()) + ");");
                            });
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ViewGifViewModel - HandleMessagePosted ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// iOS stores the path relative to the app's folder, the other platforms the full path.
        /// </summary>
        string GetFullImageFilePath()
        {
            if (string.IsNullOrWhiteSpace(_chatImage.ImageFilePath))
            {
                return null;
            }

            return Device.RuntimePlatform == Device.iOS
                ? DependencyService.Get<IImageManager>().GetFullImagePath(_chatImage.ImageFilePath)
                : _chatImage.ImageFilePath;
        }

        string GetImageUrl()
        {
            return ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(_chatImage.ImageUrl);
        }

        void Close()
        {
            if (_isClosing)
            {
                return;
            }
            _isClosing = true;

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("ViewGifViewModel - Close ERROR: " + ex.ToString());
                }
            });
        }
    }
}
