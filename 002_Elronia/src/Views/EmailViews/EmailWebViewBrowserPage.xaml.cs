/*
 * Hosts a web view that shows either a URL or an inline HTML string, with a progress bar above it
 * and a retry button below it. The two URL constructors store the address in _url and _initialUrl,
 * subscribe to the Navigating and Navigated events and add toolbar items; the HTML constructor
 * sets the source directly and adds no toolbar. OnAppearing loads _url when online, and when
 * offline with a URL it hides the browser and the bar and shows the retry button. Each finished
 * navigation copies the page's address into _url, so refresh and open-in-browser act on the
 * current page; if that handler throws, _url falls back to _initialUrl.
 */
using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Resx;
using Elronia.Templates.EmailMessPageTemplates;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
namespace Elronia.Views.EmailViews
{
    public partial class EmailWebViewBrowserPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor before CreateLayout, which places it in the grid.
        /// </summary>
        private WebView _browser;
        private ProgressBar _progressBar;

        //使用的时候加载可能会出现_url变为”http://“的情况，加载网页失败，保存原始的url
        private string _url;
        /// <summary>
        /// Fallback address, restored into _url when NavigatedEnd fails.
        /// </summary>
        private string _initialUrl;

        private Grid _grid;
        /// <summary>
        /// Retry button from NoteCommonTemplates; its click reloads _url through RefreshBrowser.
        /// </summary>
        private CustomRenderers.ExtendedButton _extendedButton;
        /// <summary>
        /// True by default; only the two-argument constructor can set it false, which drops the iOS
        /// navigation padding.
        /// </summary>
        private bool _hasiOSNavigated = true;
        public EmailWebViewBrowserPage(string url)
        {
            try
            {
                InitializeComponent();
                _url = url;
                _initialUrl = url;
                // The large fixed size request lets the browser fill its grid row.
                _browser = new ExtendedWebView
                {
                    HeightRequest = 1000,
                    WidthRequest = 1000,
                    ZoomToFit = true

                };
                // The handlers keep the progress bar and _url in step with the browser's
                // navigation.
                _browser.Navigated += NavigatedEnd;
                _browser.Navigating += NavigatingWebView;
                CreateLayout();
                CreateToolbarItems();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailWebViewBrowserPage constructor Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Same as the single-URL constructor, except that the caller chooses whether the content
        /// gets iOS padding.
        /// </summary>
        public EmailWebViewBrowserPage(string url,bool HasiOSNavigatingPad)
        {
            try
            {
                InitializeComponent();
                _url = url;
                _initialUrl = url;
                _hasiOSNavigated = HasiOSNavigatingPad;
                _browser = new ExtendedWebView
                {
                    HeightRequest = 1000,
                    WidthRequest = 1000,
                    ZoomToFit = true

                };
                _browser.Navigated += NavigatedEnd;
                _browser.Navigating += NavigatingWebView;
                CreateLayout();
                CreateToolbarItems();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailWebViewBrowserPage constructor hasiOSNavigatingPad Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Shows inline HTML; _url stays null, so OnAppearing neither reloads the source nor
        /// switches to the offline view.
        /// </summary>
        public EmailWebViewBrowserPage(string html, string type)
        {
            try
            {
                InitializeComponent();
                var source = new HtmlWebViewSource
                {
                    Html = html
                };
                _browser = new ExtendedWebView
                {
                    Source = source,
                    HeightRequest = 1000,
                    WidthRequest = 1000
                };
                _browser.Navigated -= NavigatedEnd;
                _browser.Navigating -= NavigatingWebView;
                // No toolbar items are created, so this page has no refresh or open-in-browser
                // actions.
                CreateLayout();
            }
            catch (Exception)
            {
              
            }
        }

        /// <summary>
        /// The progress bar animates from its starting 0.2 to 0.9 over 900 ms, and the URL is
        /// assigned only after that animation completes.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                if (CrossConnectivity.Current.IsConnected)
                {
                    await _progressBar.ProgressTo(0.9, 900, Easing.SpringIn);
                    _extendedButton.IsVisible = false;
                    // A null _url means the HTML constructor was used, so the source set there is
                    // kept.
                    if (_url != null)
                    {
                        _browser.Source = _url;
                    }
                }
                else if (_url != null)//未连接到互联网
                {
                    // When offline, the browser and bar are hidden and only the retry button is
                    // shown. Inline HTML needs no network and stays visible.
                    DeviceControlManager.Instance.ShowToast(AppResources.NoInternetConnection, 2.5);
                    _extendedButton.IsVisible = true;
                    _progressBar.IsVisible = false;
                    _browser.IsVisible = false;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Stacks the progress bar, a grid with the browser in its star row, and the hidden retry
        /// button; the grid's Auto row holds nothing.
        /// </summary>
        public void CreateLayout()
        {
            try
            {
                var stack = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

                // On iOS the stack is centered and expanded instead of filling.
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    stack.VerticalOptions = LayoutOptions.CenterAndExpand;
                }

                _progressBar = new ProgressBar { Progress = 0.2, HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = true };
                stack.Children.Add(_progressBar);

                _grid = new Grid();
                _grid.RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition{ Height = GridLength.Star},
                    new RowDefinition{ Height = GridLength.Auto}
                };
                _grid.Children.Add(_browser, 0, 0);

                stack.Children.Add(_grid);


                _extendedButton = NoteCommonTemplates.ReLoadOrReOpenButton();
                _extendedButton.IsVisible = false;
                // The retry button and the Refresh toolbar item share RefreshBrowser.
                _extendedButton.Clicked += RefreshBrowser;
              
                stack.Children.Add(_extendedButton);

                // Padding applies only when _hasiOSNavigated is true, and even then only on iOS.
                if (_hasiOSNavigated)
                {
                    var contentView = new ContentView
                    {
                        Content = stack,
                        Padding = Device.RuntimePlatform == "iOS" ? App.iOSNavPagePadding : new Thickness(0, 0, 0, 0)
                    };
                    Content = contentView;
                }
                else if (!_hasiOSNavigated)
                {
                    Content = new ContentView { Content = stack };
                }
            }
            catch (Exception)
            {
            
            }

        }

        /// <summary>
        /// iOS gets one primary More item that opens an action sheet; other platforms get Open via
        /// browser and Refresh as secondary items.
        /// </summary>
        private void CreateToolbarItems()
        {
            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var tooMoreItem = new ToolbarItem
                    {
                        Priority = 1,
                        Order = ToolbarItemOrder.Primary,
                        Icon = (FileImageSource)ImageSource.FromFile("images/ic_more.png")
                    };
                    tooMoreItem.Clicked += OnMoreItemClicked_IOS;
                    ToolbarItems.Add(tooMoreItem);
                }
                else
                {
                    var openBrowseItem = new ToolbarItem
                    {
                        Text = AppResources.OpenViaBrowse,
                        Priority = 0,
                        Order = ToolbarItemOrder.Secondary
                    };
                    openBrowseItem.Clicked += OnMoreItemClicked;

                    var refreshBrowseItem = new ToolbarItem
                    {
                        Text = AppResources.Refresh,
                        Priority = 1,
                        Order = ToolbarItemOrder.Secondary
                    };
                    refreshBrowseItem.Clicked += RefreshBrowser;

                    ToolbarItems.Add(openBrowseItem);
                    ToolbarItems.Add(refreshBrowseItem);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailWebViewBrowserPage CreateToolbarItems Error:" + ex.ToString());
            }

        }

        private async void OnMoreItemClicked_IOS(object sender, EventArgs e)
        {
            try
            {
                // The returned label is compared with the localized item texts; Cancel matches
                // neither, so nothing happens.
                var action = await Application.Current.MainPage.DisplayActionSheet("", AppResources.Cancel, null, AppResources.OpenViaBrowse, AppResources.Refresh);
                if (action.Equals(AppResources.OpenViaBrowse))
                {
                    OnMoreItemClicked(this, null);
                }
                else if (action.Equals(AppResources.Refresh))
                {
                    RefreshBrowser(this, null);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailWebViewBrowserPage OnMoreItemClicked_IOS Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// 刷新浏览器重新加载网页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshBrowser(object sender, EventArgs e)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    _extendedButton.IsVisible = false;
                    _progressBar.IsVisible = true;
                    _browser.IsVisible = true;
                    _browser.Source = _url;
                }
                else// 未连接到互联网
                {
                    // Offline, only a toast is shown; visibility stays as it was.
                    DeviceControlManager.Instance.ShowToast(AppResources.NoInternetConnection, 2.5);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailWebViewBrowserPage RefreshBrowser Error:" + ex.ToString());
            }
        }

        private void OnMoreItemClicked(object sender, EventArgs e)
        {
            try
            {
                // Opens the current address in the system browser; a null or malformed _url makes
                // the Uri constructor throw, which is logged.
                Device.OpenUri(new Uri(_url));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailWebViewBrowserPage OnMoreItemClicked Exception" + ex.ToString());
            }
        }

        private void NavigatingWebView(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                // Every navigation start shows the bar again; its progress value is not reset.
                _progressBar.IsVisible = true;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("EmailWebViewBrowserPage NavigatingWebView Exception" + ex.ToString());
            }
        }


        private void NavigatedEnd(object sender, WebNavigatedEventArgs e)
        {
            try
            {
                // Records the address actually reached, so links followed inside the page become
                // the target of refresh and open-in-browser.
                _url = e.Url;
                _progressBar.IsVisible = false;
            }
            catch (Exception ex)
            {
                // On failure, the page returns to the constructor's address and switches to the
                // retry view.
                _url = _initialUrl;
                _progressBar.IsVisible = false;
                _extendedButton.IsVisible = true;
                _browser.IsVisible =false;
                LogManager.Instance.Log("EmailWebViewBrowserPage NavigatedEnd Exception" + ex.ToString());
            }

        }
    }
}
