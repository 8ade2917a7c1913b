/*
 * Shows a map location by loading an openstreetmap.org page in a WebView, with a toolbar button
 * that opens ViewChatLocationInfoPage as a modal page for the given ChatLocation. A flag ignores
 * further taps while a push is still being awaited.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;

using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models.Json;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpenStreetMapsPage : ContentPage
    {
        string _url;
        /// <summary>
        /// X holds the latitude and Y the longitude, as the URL built below shows.
        /// </summary>
        Point _position;
        string _description;
        ChatLocation _chatLocation;

        bool _didClickToolbarButton;

        public OpenStreetMapsPage(Point position, string description, ChatLocation chatLocation)
        {
            InitializeComponent();

            _position = position;
            // Invariant formatting keeps a '.' decimal separator in every culture; X 22.3 and Y
            // 114.2 give mlat=22.3&mlon=114.2 and map=17/22.3/114.2, which is zoom level 17.
            _url = FormattableString.Invariant($"https://www.openstreetmap.org/?mlat={_position.X}&mlon={_position.Y}#map=17/{_position.X}/{_position.Y}&layers=N");
            _description = description;
            _chatLocation = chatLocation;
            // Cleared here; OnLocationInfoButtonClicked sets it only while its modal push is being
            // awaited.
            _didClickToolbarButton = false;

            CreateToolBarButtons();
            Title = "Open Street Map";

            CreateLayout();
        }

        private void CreateLayout()
        {
            try
            {
                WebView webView = new WebView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = _url
                };

                Content = webView;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("OpenStreetMapsPage - CreateLayout ERROR: " + ex.Message);
            }
        }

        private void CreateToolBarButtons()
        {
            try
            {
                ToolbarItem LocationInfoButton = new ToolbarItem
                {
                    Text = "Location Information",
                    Priority = 0,
                    Order = ToolbarItemOrder.Primary
                };
                LocationInfoButton.Clicked += OnLocationInfoButtonClicked;

                // The item is added on every platform; the icon is set only on Android, iOS and
                // UWP, which share the same file path on the last two.
                switch (Device.RuntimePlatform)
                {
                    case "Android":
                        // ImageSource.FromFile returns a FileImageSource, so this cast succeeds.
                        LocationInfoButton.Icon = (FileImageSource)ImageSource.FromFile("ic_info.png");
                        break;
                    case "iOS":
                        LocationInfoButton.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                        break;
                    case "UWP":
                        LocationInfoButton.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                        break;
                }
                this.ToolbarItems.Add(LocationInfoButton);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("OpenStreetMapsPage - CreateToolBarButtons ERROR: " + ex.ToString());
            }
        }

        private async void OnLocationInfoButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // A second tap during the push returns here, so duplicate info pages are not
                // stacked.
                if (_didClickToolbarButton) { return; }
                _didClickToolbarButton = true;

                await App.Current.MainPage.Navigation.PushModalAsync(new ViewChatLocationInfoPage(_chatLocation), true);

                // PushModalAsync completes once the modal page is shown, so taps are accepted
                // again after it opens, not after it closes.
                _didClickToolbarButton = false;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("OpenStreetMapsPage - OnLocationInfoButtonClicked ERROR: " + ex.ToString());
            }
        }
    }
}
