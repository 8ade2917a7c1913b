/*
 * Plays a chat video by loading its location into a WebView that fills the page. LoadURL picks the
 * location from the ChatFile and must run before CreateLayout, which passes the resulting _url as
 * the WebView source. Each step catches and logs its own exceptions, so a failure in LoadURL
 * leaves the page built with whatever _url held. CreateToolBarButtons builds an info toolbar
 * button with a per-platform icon, whose click handler is gated by _didClickToolbarButton.
 */
using System;
using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoPlayerWebViewPage : ContentPage
    {
        #region Private variables

        ChatFile _chatFile;

        /// <summary>
        /// Null until LoadURL sets it; CreateLayout reads it once.
        /// </summary>
        string _url;

        bool _didClickToolbarButton;

        #endregion

        #region Constructors

        public VideoPlayerWebViewPage(ChatFile chatFile)
        {
            InitializeComponent();

            _chatFile = chatFile;

            _didClickToolbarButton = false;
            
            LoadURL();
            CreateLayout();
        }

        #endregion

        #region Privte methods

        void LoadURL()
        {
            try
            {
                // A local FilePath is preferred; only when it is null, empty or whitespace does
                // the page fall back to the remote FileUrl.
                if (string.IsNullOrWhiteSpace(_chatFile.FilePath))
                    _url = _chatFile.FileUrl;
                else
                {
                    if (Device.RuntimePlatform == Device.Android)
                        _url = $"file://{_chatFile.FilePath}";
                    else
                        _url = _chatFile.FilePath;
                }
            }
            catch (Exception ex)
            {
                // A null _chatFile throws on the first property read and lands here, leaving _url
                // null.
                LogManager.Instance.Log("VideoPlayerWebViewPage - LoadURL ERROR: " + ex.ToString());
            }
        }

        void CreateLayout()
        {
            try
            {
                var webView = new WebView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = _url
                };
                Content = webView;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("VideoPlayerWebViewPage - CreateLayout ERROR: " + ex.ToString());
            }
        }
        
        void CreateToolBarButtons()
        {
            try
            {
                var videoInfoButton = new ToolbarItem
                {
                    Text = "Video Information",
                    Priority = 0,
                    Order = ToolbarItemOrder.Primary
                };
                videoInfoButton.Clicked += OnVideoInfoButtonClicked;
                // Android loads the icon by bare resource name, iOS and UWP from the images
                // folder; any other platform gets no icon.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        videoInfoButton.Icon = (FileImageSource)ImageSource.FromFile("ic_info.png");
                        break;
                    case Device.iOS:
                        videoInfoButton.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                        break;
                    case Device.UWP:
                        videoInfoButton.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                        break;
                }
                ToolbarItems.Add(videoInfoButton);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("VideoPlayerWebViewPage - CreateToolBarButtons ERROR: " + ex.ToString());
            }
        }

        void OnVideoInfoButtonClicked(object sender, EventArgs e)
        {
            // The body runs only while the flag is false; the flag is set and then reset to false
            // within the same synchronous call.
            if (!_didClickToolbarButton)
            {
                _didClickToolbarButton = true;
                try
                {
                    _didClickToolbarButton = false;
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("VideoPlayerWebViewPage - OnVideoInfoButtonClicked ERROR: " + ex.ToString());
                }
            }
        }

        #endregion
    }
}
