/*
 * Drives a location-picker page. It reads the device position, fills the results list with
 * addresses near that position, and swaps in Google or Baidu place suggestions while the user
 * types, restoring the nearby list when the search is cleared. Each text change starts a one-shot
 * 2-second timer, and a search runs only if the text is unchanged and no other search is running.
 * A finished search whose text no longer matches the current text is sent again with the newer
 * text. Choosing a result fills in its coordinates if needed, sends it to the room through
 * ChatManager and pops the page. UpdateCurrentLocation must finish before
 * GetAllPossibleCurrentLocationInformation, or the nearby lookup is skipped because
 * CurrentLocation is still (0, 0).
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Elronia.CustomRenderers;
using Elronia.Helpers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.Json;
using Elronia.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.ViewModels
{
    /// <summary>
    /// GoogleMapSelectLocation view model.
    /// </summary>
    public class GoogleMapSelectLocationViewModel : BaseViewModel
    {
        /// <summary>
        /// The view's list control. setIsShowingUserSearchLocations reads its Height, so it must be
        /// set before any search result is shown or the search text is cleared.
        /// </summary>
        public ExtendedListView ResultsList { get; set; }

        /// <summary>
        /// Zero means no height has been stored yet. The first call to
        /// setIsShowingUserSearchLocations stores ResultsList.Height here, and on iOS that height
        /// is put back when the map reappears.
        /// </summary>
        public double ListViewHeight { get; set; }

        /// <summary>
        /// Set once in the constructor from MapsHelper; the view type can differ from the API type
        /// below.
        /// </summary>
        MapType _mapViewType;
        public MapType MapViewType { get { return _mapViewType; } }

        /// <summary>
        /// Chooses the search backend in _GetLocationFromUserInput and is stored on each
        /// live-location result.
        /// </summary>
        MapType _mapApiType;
        public MapType MapApiType { get { return _mapApiType; } }

        /// <summary>
        /// X holds latitude and Y holds longitude, as UpdateCurrentLocation sets them; (0, 0) means
        /// no position yet.
        /// </summary>
        Point CurrentLocationProperty = new Point(0, 0);
        /// <summary>
        /// Addresses near the current position, kept so that clearing the search can refill
        /// Locations without a new lookup.
        /// </summary>
        List<LocationSearchResult> _cachedLiveLocations = new List<LocationSearchResult>();
        /// <summary>
        /// Bound to the list; this class changes it only inside BeginInvokeOnMainThread blocks.
        /// </summary>
        ObservableCollection<LocationSearchResult> LocationsProperty = new ObservableCollection<LocationSearchResult>();

        /// <summary>
        /// A null old text leaves this value as it was.
        /// </summary>
        string _lastSearchText = String.Empty;
        /// <summary>
        /// The newest search text. Timer callbacks and finished searches compare against it to
        /// throw away stale work.
        /// </summary>
        string _currentSearchText = String.Empty;

        GoogleMapHelper _googleMapHelper;
        ChatRoom RoomProperty;

        bool _areControlsEnabled = true;
        bool _isMapVisible = true;
        /// <summary>
        /// True while a search request is running; while it is set, the debounce timers start no
        /// new search.
        /// </summary>
        bool _isSearchingForUserSearchLocations;
        /// <summary>
        /// True while the list shows typed-search suggestions with the map hidden, false while it
        /// shows nearby addresses.
        /// </summary>
        bool _isShowingUserSearchLocations;

        /// <summary>
        /// Stays false until the nearby-address lookup finishes, fails or is skipped.
        /// </summary>
        bool _isSearchBarEnabled;
        bool _isClearSearchButtonVisible;

        /// <summary>
        /// Label put on the first line of a live location's description when it is chosen.
        /// </summary>
        string _liveLocationString;

        public bool IsSearchBarEnabled 
        {
            get
            {
                return _isSearchBarEnabled;
            }
            set
            {
                _isSearchBarEnabled = value;
                OnPropertyChanged("IsSearchBarEnabled");
            }
        }

        public bool AreControlsEnabled
        {
            get
            {
                return _areControlsEnabled;
            }
            set
            {
                _areControlsEnabled = value;
                OnPropertyChanged("AreControlsEnabled");
            }
        }

        public bool IsMapVisible 
        {
            get 
            {
                return _isMapVisible;
            }
            set
            {
                _isMapVisible = value;
                OnPropertyChanged("IsMapVisible");
            }
        }

        public bool IsClearSearchButtonVisible 
        {
            get 
            {
                return _isClearSearchButtonVisible;
            }
            set
            {
                // Raises the change only when the value really changes, since
                // HandleSearchTextChanged sets it on every keystroke.
                if (_isClearSearchButtonVisible != value)
                {
                    _isClearSearchButtonVisible = value;
                    OnPropertyChanged("IsClearSearchButtonVisible");
                }
            }
        }

        public ChatRoom Room
        {
            get
            {
                return RoomProperty;
            }
            set
            {
                RoomProperty = value;
                OnPropertyChanged("Room");
            }
        }

        public Point CurrentLocation
        {
            get
            {
                return CurrentLocationProperty;
            }
            set
            {
                CurrentLocationProperty = value;
                OnPropertyChanged("CurrentLocation");
            }
        }

        public ObservableCollection<LocationSearchResult> Locations
        {
            get
            {
                return LocationsProperty;
            }
            set
            {
                LocationsProperty = value;
                OnPropertyChanged("Locations");
            }
        }

        /// <summary>
        /// Builds a result at the current coordinates with an empty description, marked as live and
        /// tagged with the API type; the X and Y values are copied into a new Point.
        /// </summary>
        public LocationSearchResult GetLiveLocationSearchResult()
        {
            return new LocationSearchResult(string.Empty, new Point(CurrentLocation.X, CurrentLocation.Y), true, _mapApiType);
        }

        /// <summary>
        /// Hides the map while suggestions are shown and shows it again otherwise. The list height
        /// is stored before the first switch, and on iOS HeightRequest is set back to it when the
        /// map returns. Property changes run on the main thread because callers run on timer and
        /// async threads.
        /// </summary>
        void setIsShowingUserSearchLocations(bool isShowingUserSearchLocations)
        {
            _isShowingUserSearchLocations = isShowingUserSearchLocations;

            if (ListViewHeight == 0)
            {
                ListViewHeight = ResultsList.Height;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                IsMapVisible = !_isShowingUserSearchLocations;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (IsMapVisible)
                    {
                        ResultsList.HeightRequest = ListViewHeight;
                    }
                }
            });
        }

        /// <summary>
        /// The room is kept for HandleLocationClicked to send the chosen place to; the map types
        /// are read once here and never change afterwards.
        /// </summary>
        public GoogleMapSelectLocationViewModel(ChatRoom chatRoom) : base()
        {
            IsBusy = false;
            _mapViewType = MapsHelper.GetMapViewToShow();
            _mapApiType = MapsHelper.GetMapAPIToUse();
            ListViewHeight = 0;
            RoomProperty = chatRoom;
            _liveLocationString = String.Format("{0} {1}", "📍", "Live Location");
            _googleMapHelper = new GoogleMapHelper();
        }

        /// <summary>
        /// Returns true whenever the first reading is non-null, even if the retry below is used. A
        /// first reading of exactly (0, 0) is requested once more with the same arguments, and that
        /// second reading is used. On an exception the error is logged, false is returned and
        /// CurrentLocation keeps its old value.
        /// </summary>
        public async Task<bool> UpdateCurrentLocation()
        {
            bool success = false;

            try
            {
                var position = await DeviceControlManager.Instance.GetGeolocationAsync(1, 15000);

                if (position != null)
                {
                    success = true;
                    if (position.Latitude == 0 && position.Longitude == 0)
                        position = await DeviceControlManager.Instance.GetGeolocationAsync(1, 15000);
                    var currentLocPoint = new Point(position.Latitude, position.Longitude);
                    CurrentLocation = currentLocPoint;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GoogleMapSelectLocationPage - UpdateLocation ERROR: " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// async void, so callers cannot await it or catch its errors; failures are logged here. A
        /// black-masked loading overlay covers the page while MapsHelper looks up addresses for
        /// CurrentLocation.X and Y (latitude and longitude).
        /// </summary>
        public async void GetAllPossibleCurrentLocationInformation()
        {
            try
            {
                // (0, 0) is the initial CurrentLocation, so it is read as "no fix yet". The cache
                // is emptied, no nearby addresses are fetched, and the search bar is enabled.
                if (CurrentLocation.X == 0 && CurrentLocation.Y == 0)
                {
                    _cachedLiveLocations = new List<LocationSearchResult>();
                    IsSearchBarEnabled = true;
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.ShowLoading(AppResources.PleaseWaitWithEllipsis, MaskType.Black);
                });

                var cachedLiveLocations = await MapsHelper.GetAllPossibleCurrentLocationInformation(CurrentLocation.X, CurrentLocation.Y, _mapApiType);

                // Stored before the UI update so that a later cleared search can restore the same
                // list.
                _cachedLiveLocations = cachedLiveLocations;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Appends to Locations without clearing it first.
                    for (int i = 0; i < _cachedLiveLocations.Count; i++)
                    {
                        Locations.Add(_cachedLiveLocations[i]);
                    }
                });

                // Queued after the block that adds the items, so the overlay is hidden and
                // searching is enabled once the list is filled.
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.HideLoading();
                    IsSearchBarEnabled = true;
                });
            }
            catch (Exception ex)
            {
                // On failure the overlay is still hidden and the search bar enabled, so the page
                // stays usable without nearby results.
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.HideLoading();
                    IsSearchBarEnabled = true;
                });
                LogManager.Instance.Log("GoogleMapSelectLocationViewModel - GetAllPossibleCurrentLocationInformation ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// A null selection turns the controls back on and does nothing else. Newlines in the
        /// description become ", " so the address fits on one line.
        /// </summary>
        public async void HandleLocationClicked(LocationSearchResult location)
        {
            try
            {
                if (location == null)
                {
                    AreControlsEnabled = true;
                    return;
                }

                var address = location.Description.Replace("\n", ", ");

                // For example, "12 Main St\nSpringfield" becomes the live label, a newline, then
                // "12 Main St, Springfield".
                if (location.IsLiveLocation)
                {
                    location.Description = String.Format("{0}\n{1}", _liveLocationString, address);
                }
                else if (location.Point == null && !String.IsNullOrWhiteSpace(location.GooglePlaceId))
                {
                    // Google suggestions hold only a place id, so the coordinates come from a
                    // place-details lookup, and the full details are also stored on the result.
                    var googlePlace = await _googleMapHelper.GetPlaceDetails(location.GooglePlaceId);
                    if (googlePlace != null)
                    {
                        location.GooglePlaceInfo = googlePlace;

                        var point = new Point(googlePlace.Result.Geometry.Location.Latitude, googlePlace.Result.Geometry.Location.Longitude);
                        location.Point = point;
                    }
                }

                // No coordinates means the details lookup returned null or there was no place id;
                // the controls are turned back on so the user can pick again.
                if (location.Point == null)
                {
                    AreControlsEnabled = true;
                    return;
                }


                // Stay disabled because we're leaving this page
                ChatManager.Instance.SendLocation(location, Room);

                // Leaving the page after the send is queued is why the controls are left disabled
                // on this path.
                await App.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("GoogleMapSelectLocationViewModel - HandleLocationClicked ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Called on every text change. It keeps the newest text, shows or hides the clear button,
        /// and either restores the nearby list or schedules a delayed search.
        /// </summary>
        public void HandleSearchTextChanged(string oldText, string newText)
        {
            try
            {
                if (oldText != null)
                {
                    _lastSearchText = oldText;
                }

                _currentSearchText = newText;

                // Whitespace-only text counts as empty. Clearing the running-search flag lets the
                // next typed text start a search right away.
                if (String.IsNullOrWhiteSpace(_currentSearchText))
                {
                    // If there is no text in the search bar
                    _isSearchingForUserSearchLocations = false;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsClearSearchButtonVisible = false;
                    });

                    // The list is refilled from the cache only when suggestions are showing, so
                    // clearing text that never produced a search leaves the list alone.
                    if (_isShowingUserSearchLocations)
                    {
                        setIsShowingUserSearchLocations(false);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                Locations.Clear();
                                for (int i = 0; i < _cachedLiveLocations.Count; i++)
                                {
                                    Locations.Add(_cachedLiveLocations.ElementAt(i));
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManager.Instance.Log("GoogleMapSelectLocationViewModel - HandleSearchTextChanged ERROR (when restoring the Live Locations): " + ex.ToString());
                            }
                        });
                    }
                }
                else
                {
                    // Read on the calling thread; the setter's equality check stops repeated
                    // change events from later keystrokes.
                    if (!IsClearSearchButtonVisible)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsClearSearchButtonVisible = true;
                        });
                    }

                    // If there is at least one character in the search bar
                    Device.StartTimer(TimeSpan.FromMilliseconds(2000), () =>
                    {
                        if (!_isSearchingForUserSearchLocations && !string.IsNullOrWhiteSpace(_currentSearchText) && _currentSearchText.Equals(newText))
                        {
                            _isSearchingForUserSearchLocations = true;
                            _GetLocationFromUserInput(_currentSearchText);
                        }
                        return false;
                    });
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Any API type other than Baidu falls back to Google.
        /// </summary>
        void _GetLocationFromUserInput(string address)
        {
            switch (_mapApiType)
            {
                case MapType.Google:
                    _GetLocationFromUserInputWithGoogleMaps(address);
                    break;
                case MapType.Baidu:
                    _GetLocationFromUserInputWithBaiduMaps(address);
                    break;
                default:
                    _GetLocationFromUserInputWithGoogleMaps(address);
                    break;
            }
        }

        /// <summary>
        /// The results are used only if the text still matches. Otherwise the search is sent again
        /// with the newer text, and the running flag stays true so no timer starts a second search
        /// in the meantime.
        /// </summary>
        async void _GetLocationFromUserInputWithGoogleMaps(string address)
        {
            try
            {
                var placeResults = await _googleMapHelper.GetPlaces(address);

                if (address.Equals(_currentSearchText))
                {
                    // Update the UI
                    _isSearchingForUserSearchLocations = false;
                    setIsShowingUserSearchLocations(true);

                    Device.BeginInvokeOnMainThread(() => {
                        try
                        {
                            Locations.Clear();

                            if (placeResults != null)
                            {
                                // Each autocomplete entry with a non-blank description becomes a
                                // result holding only its text and place id; HandleLocationClicked
                                // fills in the coordinates. The try around each entry means one
                                // bad entry does not drop the rest.
                                foreach (var place in placeResults.AutoCompletePlaces)
                                {
                                    try
                                    {
                                        if (!String.IsNullOrWhiteSpace(place.Description))
                                        {
                                            Locations.Add(new LocationSearchResult(place.Description, place.PlaceId, false));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogManager.Instance.Log("GoogleMapSelectlocationViewModel - _GetLocationFromUserInputWithGoogleMaps[2] ERROR: " + ex.ToString());
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log("GoogleMapSelectlocationViewModel - _GetLocationFromUserInputWithGoogleMaps[1] ERROR: " + ex.ToString());
                        }
                    });
                    return;
                }

                // Otherwise the search bar's text has changed after we made our search call,
                //  Let's reinvoke this method with the current search bar text
                if (!String.IsNullOrWhiteSpace(_currentSearchText))
                {
                    _GetLocationFromUserInput(_currentSearchText);
                }
            }
            catch (Exception ex)
            {
                _isSearchingForUserSearchLocations = false;
                LogManager.Instance.Log("GoogleMapSelectLocationPage - _GetLocationFromUserInputWithGoogleMaps[0] ERROR: " + ex.Message);
            }
        }


        /// <summary>
        /// Same stale-text handling as the Google path, but Baidu suggestions carry coordinates
        /// directly, so a chosen entry needs no details lookup.
        /// </summary>
        async void _GetLocationFromUserInputWithBaiduMaps(string address)
        {
            try
            {
                var suggestedAddresses = await BaiduMapsHelper.GetSuggestedAddresses(address, 0, 0);

                if (address.Equals(_currentSearchText))
                {
                    // Update the UI
                    _isSearchingForUserSearchLocations = false;
                    setIsShowingUserSearchLocations(true);

                    Device.BeginInvokeOnMainThread(() => {
                        try
                        {
                            Locations.Clear();

                            if (suggestedAddresses != null)
                            {
                                if (suggestedAddresses.Length > 0)
                                {
                                    foreach (var suggestedAddress in suggestedAddresses)
                                    {
                                        try
                                        {
                                            var prettyAddress = suggestedAddress.GetPrettyAddress();
                                            // The Point is built before the blank-address check,
                                            // so an entry without a location throws and is logged
                                            // by the catch for that entry alone.
                                            var point = new Point(suggestedAddress.location.lat, suggestedAddress.location.lng);
                                            if (!String.IsNullOrWhiteSpace(prettyAddress))
                                            {
                                                // Tagged as Baidu with the Point filled in, so
                                                // HandleLocationClicked skips the details branch and
                                                // sends it directly.
                                                var locResult = new LocationSearchResult(prettyAddress, false, MapType.Baidu)
                                                {
                                                    Point = point
                                                };
                                                Locations.Add(locResult);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LogManager.Instance.Log("GoogleMapSelectlocationViewModel - _GetLocationFromUserInputWithBaiduMaps[2] ERROR: " + ex.ToString());
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Instance.Log("GoogleMapSelectlocationViewModel - _GetLocationFromUserInputWithBaiduMaps[1] ERROR: " + ex.ToString());
                        }
                    });
                    return;
                }

                // Otherwise the search bar's text has changed after we made our search call,
                //  Let's reinvoke this method with the current search bar text
                if (!String.IsNullOrWhiteSpace(_currentSearchText))
                {
                    _GetLocationFromUserInput(_currentSearchText);
                }
            }
            catch (Exception ex)
            {
                // Only logs the error; the list and the flags keep their current values.
                LogManager.Instance.Log("GoogleMapSelectLocationPage - _GetLocationFromUserInputWithBaiduMaps[0] ERROR: " + ex.Message);
            }
        }

    }
}
