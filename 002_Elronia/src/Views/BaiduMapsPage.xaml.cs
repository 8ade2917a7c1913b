/*
 * Shows a location on a Baidu map, rendered as HTML inside a WebView from the X and Y of the given
 * point. A toolbar button opens the ChatLocation's details in a modal page. The constructor stores
 * its arguments, adds the button and then builds the layout. A flag keeps repeated taps from
 * pushing more than one details page while a push is still pending.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Geolocator;

using Elronia.Resx;

using Elronia.Helpers;
using Elronia.Models.Json;
using Elronia.Managers;

namespace Elronia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BaiduMapsPage : ContentPage
	{
        /// <summary>
        /// Its X and Y are passed to MapsHelper as the map coordinates.
        /// </summary>
        Point _position;
        string _description;
        ChatLocation _chatLocation;

        /// <summary>
        /// Set while the modal push is awaited; any tap during that time returns at once.
        /// </summary>
        bool _didClickToolbarButton;

		public BaiduMapsPage(Point position, string description, ChatLocation chatLocation)
		{
            InitializeComponent();

            _position = position;
            _description = description;
            _chatLocation = chatLocation;
            _didClickToolbarButton = false;

            CreateToolBarButtons();

            Title = "百度地图";
            CreateLayout(_position, _description);
		}

        void CreateToolBarButtons()
        {
            try
            {
                ToolbarItem tbiLocationInformation = new ToolbarItem
                {
                    Text = "Location Information",
                    Priority = 0,
                    Order = ToolbarItemOrder.Primary
                };
                tbiLocationInformation.Clicked += OnLocationInfoButtonClicked;

                // Android loads ic_info.png while iOS and UWP load images/info.png; other
                // platforms leave the item without an icon.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        tbiLocationInformation.Icon = (FileImageSource)ImageSource.FromFile("ic_info.png");
                        break;
                    case Device.iOS:
                        tbiLocationInformation.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                        break;
                    case Device.UWP:
                        tbiLocationInformation.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                        break;
                }

                ToolbarItems.Add(tbiLocationInformation);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("BaiduMapsPage - CreateToolBarButtons ERROR: " + ex.ToString());
            }
        }

        async void OnLocationInfoButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Without this check, a second tap before the push finishes would open a duplicate
                // details page.
                if (_didClickToolbarButton)
                {
                    return;
                }

                _didClickToolbarButton = true;

                // The page is pushed modally through the application's main page navigation rather
                // than through this page's own navigation.
                var nav = Application.Current.MainPage.Navigation;
                await nav.PushModalAsync(new ViewChatLocationInfoPage(_chatLocation));

                // The flag is cleared only after the push completes, so the button responds again
                // once the details page has been shown.
                _didClickToolbarButton = false;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("BaiduMapsPage - OnLocationInfoButtonClicked ERROR: " + ex.ToString());
            }
        }

        void CreateLayout(Point position, string address)
        {
            try
            {
                // The map page is supplied as an HTML string instead of a URL.
                var webView = new WebView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = new HtmlWebViewSource
                    {
                        Html = MapsHelper.GetBaiduMapHtml(position.X, position.Y, 18)
                    }
                };

                // If building the view throws, Content is never replaced and only the exception
                // message is logged.
                Content = webView;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("BaiduMapsPage - CreateLayout ERROR: " + ex.Message);
            }
        }
    }
}
