/*
 * Shows an ExtendedWebView either for a URL (optionally a PDF) or for an HTML source, and keeps
 * the page title and subtitle in step with it. Only the URL constructor sets _url and wires the
 * navigation events. Navigating sets the subtitle to the target URL, and a successful Navigated
 * sets the title to the PDF file name or to the page's document.title read through JavaScript. A
 * non-blank _url also adds an overflow menu offering open in browser, copy URL and refresh.
 * Constructors and helpers log or swallow their exceptions rather than rethrowing.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;
using Acr.UserDialogs;
using System.IO;
using Elronia.Managers;
using Elronia.Resx;
using HtmlAgilityPack;
using Elronia.Interfaces;
using Elronia.CustomRenderers;

namespace Elronia.Views
{
    public partial class WebViewPage : ExtendedContentPage
    {
        /// <summary>
        /// A single space, used as the fallback title and subtitle whenever nothing usable is
        /// available.
        /// </summary>
        private const string EMPTY_TITLE = " ";
        ExtendedWebView _browser;
        private string _url;
        /// <summary>
        /// Built once in CreateToolbarItems and shown again on each menu tap.
        /// </summary>
        ActionSheetConfig config;
        /// <summary>
        /// Set only for PDFs; UpdateTitle uses it instead of reading document.title.
        /// </summary>
        private string _filename = null;

        public WebViewPage(string url, bool zoomToFit = true, bool isPdf = false)
        {
            try
            {
                InitializeComponent();
                _url = url;
                if (isPdf)
                {
                    // GetFileName keeps the last path segment. For example, "docs/a.pdf" gives
                    // "a.pdf".
                    _filename = System.IO.Path.GetFileName(url);
                }
                LogManager.Instance.Log("WebViewPage Constructor [1] called. Url: " + _url);
                _browser = new ExtendedWebView()
                {
                    ZoomToFit = zoomToFit,
                    Source = _url,
                    WebPageTitle = EMPTY_TITLE,
                    Uri = _url,
                    IsPdf = isPdf
                };

                _browser.Navigating += HandleBrowserNavigating;
                _browser.Navigated += HandleBrowserNavigated;
                CreateLayout();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("WebViewPage - Constructor [1] ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Used for HTML content. _url stays null, so no menu is added. The given title is set
        /// directly, and because no navigation events are wired here, the title is never replaced
        /// from the page.
        /// </summary>
        public WebViewPage(Xamarin.Forms.HtmlWebViewSource htmlSource, bool zoomToFit = false, string title = EMPTY_TITLE, string backgroundColor = "#ffffff")
        {
            LogManager.Instance.Log("WebViewPage Constructor [3] called");
            try
            {
                InitializeComponent();
                _browser = new ExtendedWebView()
                {
                    Source = htmlSource,
                    ZoomToFit = zoomToFit,
                    WebPageTitle = title,
                };
                _browser.Margin = 0;
                this.Title = title;
                // Color.FromHex parses the backgroundColor string, which defaults to white.
                this.BackgroundColor = Color.FromHex(backgroundColor);
                CreateLayout();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("WebViewPage - Constructor [3] ERROR: " + ex.ToString());
            }
        }

        private void CreateLayout()
        {
            try
            {
                Grid grid = new Grid
                {
                    Margin = 0,
                    RowSpacing = 0
                };

                if (Device.RuntimePlatform == Device.iOS)
                {
                    grid.Padding = new Thickness(0, 44 + App.iOSStatusBarHeight, 0, 0);
                }
                // Row 0 takes all the space and row 1 has zero height, so the browser fills the
                // grid.
                grid.RowDefinitions = new RowDefinitionCollection()
                    {
                        new RowDefinition {Height = GridLength.Star},
                        new RowDefinition {Height = new GridLength(0)},
                    };
                grid.Children.Add(_browser, 0, 0);

                // Only the URL constructor sets _url, so HTML pages get no toolbar menu.
                if (!string.IsNullOrWhiteSpace(_url))
                {
                    CreateToolbarItems();
                }

                Content = grid;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("WebViewPage - CreateLayout ERROR: " + ex.ToString());
            }
        }
        private void CreateToolbarItems()
        {
            try
            {
                #region Configure Toolbaritems
                // The three options below run when chosen; Cancel just closes the sheet.
                config = new ActionSheetConfig
                {
                    UseBottomSheet = true,
                    Cancel = new ActionSheetOption(AppResources.Cancel)

                };

                config.Add(AppResources.OpenInBrowser, new System.Action(() =>
                {
                    try
                    {
                        // Opens the original _url, not the browser's current Source, which Copy
                        // and Refresh use.
                        Device.OpenUri(new Uri(_url));

                    }
                    catch
                    {
                        DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
                    }
                }),
                null);
                // Copies the URL of the browser's current Source. For a source that is not a
                // UrlWebViewSource, the cast throws and an error toast is shown instead.
                config.Add(AppResources.CopyUrl, new System.Action(() =>
                {
                    try
                    {
                        (Xamarin.Forms.DependencyService.Get<IClipboard>()).CopyTextToClipboard(((UrlWebViewSource)_browser.Source).Url);
                        DeviceControlManager.Instance.ShowToast(AppResources.CopySuccess, 2);
                    }
                    catch
                    {
                        DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
                    }
                }),
                null);
                config.Add(AppResources.Refresh, new Action(() =>
                {
                    try
                    {
                        // Assigning a new source built from the same URL makes the view load the
                        // page again.
                        _browser.Source = ((UrlWebViewSource)_browser.Source).Url;
                    }
                    catch
                    {
                        DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
                    }
                }),
                null);
                ToolbarItem menuItem = new ToolbarItem()
                {
                    Priority = 0,
                    Order = ToolbarItemOrder.Primary
                };
                menuItem.Clicked += (s, e) =>
                {
                    UserDialogs.Instance.ActionSheet(config);
                };

                // Only Android and iOS get an icon; on other platforms the item has none.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        menuItem.Icon = (FileImageSource)Xamarin.Forms.ImageSource.FromFile("ic_more_vert.png");
                        break;
                    case Device.iOS:
                        menuItem.Icon = (FileImageSource)Xamarin.Forms.ImageSource.FromFile("images/ic_more_dots.png");
                        break;
                }

                this.ToolbarItems.Add(menuItem);
                #endregion
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("WebViewPage - CreateToolbarItems ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// With no argument, the title comes from _filename if set, otherwise from the page's
        /// document.title. The work on the page is sent to the main thread, and all exceptions are
        /// swallowed.
        /// </summary>
        private async void UpdateTitle(string title = null)
        {
            try
            {
                if (title == null)
                {
                    if (_filename != null)
                        title = _filename;
                    else
                    {
                        var result = await _browser.EvaluateJavaScript("document.title");
                        title = result;
                    }
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            // A blank result, or one that is just two double-quote characters once
                            // spaces are removed, becomes EMPTY_TITLE. On iOS, titles longer than
                            // 24 characters are cut to 24 with "..." added; for example, 30
                            // characters become the first 24 plus "...".
                            this.Title = !string.IsNullOrWhiteSpace(title) && title?.Replace(" ", "") != $"{Convert.ToChar(34)}{Convert.ToChar(34)}"
                                ? title.Length <= 24
                                    ? title
                                    : $"{title.Substring(0, 24)}..."
                                : EMPTY_TITLE;
                        }
                        else
                        {
                            this.Title = !string.IsNullOrWhiteSpace(title) && title?.Replace(" ", "") != $"{Convert.ToChar(34)}{Convert.ToChar(34)}"
                                ? title
                                : EMPTY_TITLE;
                        }
                        // Strips one leading and one trailing double quote. For example, a result
                        // wrapped in quotes, "Home", becomes Home.
                        if (this.Title.StartsWith($"{Convert.ToChar(34)}"))
                        {
                            this.Title = this.Title.Substring(1, this.Title.Length - 1);
                        }
                        if (this.Title.EndsWith($"{Convert.ToChar(34)}"))
                        {
                            this.Title = this.Title.Substring(0, this.Title.Length - 1);
                        }
                    }
                    catch { }
                });
            }
            catch
            {

            }
        }

        /// <summary>
        /// Shows the URL being loaded as the subtitle. On iOS, longer values are cut to 30
        /// characters plus "..."; blank values become EMPTY_TITLE.
        /// </summary>
        private void UpdateSubtitle(string subtitle)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        Subtitle = string.IsNullOrWhiteSpace(subtitle)
                            ? EMPTY_TITLE
                            : subtitle.Length <= 30
                                ? subtitle
                                : $"{subtitle.Substring(0, 30)}...";
                    }
                    else
                    {
                        Subtitle = string.IsNullOrWhiteSpace(subtitle)
                            ? EMPTY_TITLE
                            : subtitle;
                    }
                }
                catch { }
            });
        }

        private void HandleBrowserNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (e != null)
            {
                UpdateSubtitle(e.Url);
            }
        }

        /// <summary>
        /// Only a successful navigation refreshes the title; failed or cancelled loads keep the
        /// previous one.
        /// </summary>
        private void HandleBrowserNavigated(object sender, WebNavigatedEventArgs e)
        {
            switch (e.Result)
            {
                case WebNavigationResult.Success:
                    UpdateTitle();
                    break;
            }
        }
    }
}
