/*
 * Shows one position on a street map with a single pin, plus a toolbar button that opens a modal
 * page with the chat location's details. The constructor stores the position, description and chat
 * location, adds the toolbar button, and then builds the map layout, using the description as the
 * pin label. Errors while building the toolbar or the layout, or while navigating, are caught and
 * logged rather than thrown. A failure therefore leaves the page without that part instead of
 * ending it.
 */
using System;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Models.Json;
using Elronia.Resx;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoogleMapViewPage : ContentPage
    {
        private Position _position;
        private string _description;
        private ChatLocation _chatLocation;
        /// <summary>
        /// Blocks a second tap from pushing another modal page while the first push is still being
        /// awaited.
        /// </summary>
        private bool _didClickToolbarButton;

        public GoogleMapViewPage(Position position, string description, ChatLocation chatLocation)
        {
            InitializeComponent();
            _position = position;
            _description = description;
            _chatLocation = chatLocation;
            _didClickToolbarButton = false;

            CreateToolBarButtons();

            Title = AppResources.GoogleMaps;

            CreateLayout(_position, _description);
        }

        private void CreateToolBarButtons()
        {
            try
            {
                ToolbarItem locInfoButton = new ToolbarItem
                {
                    Text = "Location Information",
                    Priority = 0,
                    Order = ToolbarItemOrder.Primary
                };
                locInfoButton.Clicked += OnLocationInfoButtonClicked;
                // Only Android, iOS and UWP get an icon; on any other platform the button shows
                // just its text.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        locInfoButton.Icon = (FileImageSource)ImageSource.FromFile("ic_info.png");
                        break;
                    case Device.iOS:
                        locInfoButton.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                        break;
                    case Device.UWP:
                        locInfoButton.Icon = (FileImageSource)ImageSource.FromFile("images/info.png");
                        break;
                }
                ToolbarItems.Add(locInfoButton);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GoogleMapViewPage - CreateToolBarButtons ERROR: " + ex.ToString());
            }
        }

        async void OnLocationInfoButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if(_didClickToolbarButton) { return; }
                // Set before the await so that a quick second tap returns at the check above. If
                // the push throws, the catch skips the reset below, so the flag stays true and
                // later taps return early.
                _didClickToolbarButton = true;

                await Application.Current.MainPage.Navigation.PushModalAsync(new ViewChatLocationInfoPage(_chatLocation), true);
                
                // Runs once the awaited push finishes, which allows the button to open the info
                // page again.
                _didClickToolbarButton = false;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GoogleMapViewPage - OnLocationInfoButtonClicked ERROR: " + ex.ToString());
            }

        }

        void CreateLayout(Position position, string address)
        {
            try
            {
                StackLayout mainStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                Map map = new Map
                {
                    MapType = MapType.Street,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                map.UiSettings.ZoomControlsEnabled = true;
                map.UiSettings.ZoomGesturesEnabled = true;
                map.UiSettings.MapToolbarEnabled = true;
                map.UiSettings.MyLocationButtonEnabled = true;
                map.UiSettings.IndoorLevelPickerEnabled = true;
                map.UiSettings.CompassEnabled = true;
                map.UiSettings.ScrollGesturesEnabled = true;
                map.MyLocationEnabled = true;
                map.IsIndoorEnabled = true;
                // Centers the view on the given position with a span of the helper's default
                // radius, and animates the move.
                map.MoveToRegion(MapSpan.FromCenterAndRadius(position, GoogleMapHelper.DEFAULT_RADIUS), true);
                mainStack.Children.Add(map);

                // An empty or whitespace-only description gives the pin the label "1" instead.
                Pin sourcePin = new Pin
                {
                    Label = string.IsNullOrWhiteSpace(address) ? "1" : address,
                    Type = PinType.Place,
                    Position = position
                };
                map.Pins.Add(sourcePin);

                // The page content is replaced only if every step above succeeds; on an exception
                // the page keeps whatever InitializeComponent set.
                Content = mainStack;
            }
            catch (Exception e)
            {
                // Logs only the exception message, while the other two handlers log the full
                // exception text.
                LogManager.Instance.Log("GoogleMapViewPage - CreateLayout ERROR: " + e.Message);
            }

        }
    }
}
