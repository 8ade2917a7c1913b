/*
 * Runs a location-based search for nearby users over the XMPP connection and turns the reply into
 * a sorted, bindable UserList. SearchForPeopleNearby checks connectivity and location permission,
 * then starts a search path, prompts for an address, or asks for permission and re-enters itself
 * once it is granted. Each search path shows a loading dialog, arms a one-shot timer through
 * StartTimeout, reads the device position and sends the request with OnListReceived as callback.
 * The timer and OnListReceived both run on the main thread and share _didTimeout and
 * _didReceiveResponse, so whichever runs first decides whether the user sees results or a no-users
 * event.
 */
using Acr.UserDialogs;
using Plugin.Connectivity;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.EventArgs;
using Elronia.Resx;
using Elronia.Views;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    public class PeopleNearbyViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised with a search type when the timer expires before any reply, or when a reply
        /// arrives with no entries.
        /// </summary>
        public EventHandler<SearchType> NoUsersFound;
        public EventHandler OnUnableToAccessLocation;
        public EventHandler OnPromptForAddress;
        public EventHandler NetworkNotAvailable;
        public EventHandler<SearchType> UserListReceived;

        const int TIMEOUT_DETERMINE_GPS_LOCATION_SECONDS = 15;
        const int TIMEOUT_GETTING_PEOPLE_NEARBY_SECONDS = 10;
        /// <summary>
        /// 15 + 10 = 25 seconds: the timer for a GPS-based search has to cover both the position
        /// lookup and the request.
        /// </summary>
        const int TIMEOUT_TOTAL_SECONDS = TIMEOUT_DETERMINE_GPS_LOCATION_SECONDS + TIMEOUT_GETTING_PEOPLE_NEARBY_SECONDS;

        /// <summary>
        /// Both flags are reset by SearchForPeopleNearby and are otherwise read and set only inside
        /// main-thread callbacks, where the first of timer and reply to run wins.
        /// </summary>
        bool _didTimeout;
        bool _didReceiveResponse;
        /// <summary>
        /// Incremented on every StartTimeout call, so a timer left over from an earlier search sees
        /// a newer generation and does nothing.
        /// </summary>
        int _searchGeneration;

        SearchType _lastSearchType;

        ObservableCollection<RecommendedUser> _userList;
        public ObservableCollection<RecommendedUser> UserList
        {
            get
            {
                return _userList;
            }
            set
            {
                _userList = value;
                OnPropertyChanged("UserList");
            }
        }

        private ImageSource DisconnectImageProperty;
        public ImageSource DisconnectImage
        {
            get
            {
                return DisconnectImageProperty;
            }
            set
            {
                DisconnectImageProperty = value;
                OnPropertyChanged("DisconnectImage");
            }
        }

        public SearchType LastSearchType
        {
            get
            {
                return _lastSearchType;
            }
        }

        public PeopleNearbyViewModel()
        {
            _userList = new ObservableCollection<RecommendedUser>();
            _lastSearchType = SearchType.None;
            DisconnectImageProperty = ImageSource.FromResource("Vellaren.Resources.NetworkDisconnectImage.png");
        }

        public async void SearchForPeopleNearby(SearchType searchType)
        {
            try
            {
                _didTimeout = false;
                _didReceiveResponse = false;

                // Checked before permissions, so an offline device or a disconnected XMPP session
                // only raises NetworkNotAvailable and starts no timer or dialog.
                if (!CrossConnectivity.Current.IsConnected || App.XmppHelper.GetXMPPState() == XMPPState.Disconnected)
                {
                    NetworkNotAvailable?.Invoke(this, null);
                    return;
                }

                bool doesHavePermissionToAccessGeolocation = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location) == PermissionStatus.Granted;
                bool isLocationCountGreaterThanZero = LocationManager.Instance.LocationCount > 0;

                // An explicit PeopleNearbyOnly request is honoured first; any other requested type
                // runs the combined search when at least one stored location exists, so the
                // argument only matters for PeopleNearbyOnly.
                if (doesHavePermissionToAccessGeolocation && searchType == SearchType.PeopleNearbyOnly)
                {
                    _lastSearchType = SearchType.PeopleNearbyOnly;
                    _searchPeopleNearby();
                }
                else if (doesHavePermissionToAccessGeolocation && isLocationCountGreaterThanZero)
                {
                    _lastSearchType = SearchType.PeopleNearbyAndNeighbors;
                    _SearchPeopleNearbyAndNeighbors();
                }
                else if (doesHavePermissionToAccessGeolocation)
                {
                    // Permission is granted but no locations are stored, so the page is asked to
                    // collect an address instead of searching.
                    OnPromptForAddress?.Invoke(this, null);
                }
                else
                {
                    _AskForPermissionToAccessLocation();
                }
            }
            catch (Exception) { }
        }

        private async void _SearchPeopleNearbyAndNeighbors()
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Searching);
                // The timer is armed before the position lookup, so if the lookup throws, the
                // catch below swallows it and the timer later hides the dialog and raises
                // NoUsersFound.
                StartTimeout(TIMEOUT_TOTAL_SECONDS, SearchType.PeopleNearbyAndNeighbors);

                // The GPS wait is given in milliseconds, 15 * 1000 = 15000, and the position is
                // stored in LocationManager as the last known one before the request is sent.
                Position currentPosition = await DeviceControlManager.Instance.GetGeolocationAsync(_GetGeoLocationAccuracy(), TIMEOUT_DETERMINE_GPS_LOCATION_SECONDS * 1000);
                LocationManager.Instance.LastKnownPosition = currentPosition;

                App.XmppHelper.GetPeopleNearby(currentPosition, true, true, OnListReceived);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same flow as the combined search; only the second flag passed to GetPeopleNearby and the
        /// recorded search type differ.
        /// </summary>
        private async void _searchPeopleNearby()
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Searching);
                StartTimeout(TIMEOUT_TOTAL_SECONDS, SearchType.PeopleNearbyOnly);

                Position currentPosition = await DeviceControlManager.Instance.GetGeolocationAsync(_GetGeoLocationAccuracy(), TIMEOUT_DETERMINE_GPS_LOCATION_SECONDS * 1000);
                LocationManager.Instance.LastKnownPosition = currentPosition;

                App.XmppHelper.GetPeopleNearby(currentPosition, true, false, OnListReceived);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// No position is looked up here, so the timer only covers the 10 second request time.
        /// </summary>
        private void _searchNeighbors()
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Searching);
                StartTimeout(TIMEOUT_GETTING_PEOPLE_NEARBY_SECONDS, SearchType.NeighborsOnly);

                App.XmppHelper.GetPeopleNearby(null, false, true, OnListReceived);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Platform-specific accuracy value for GetGeolocationAsync: 250 on iOS, and 100 on Android
        /// and on any other platform.
        /// </summary>
        private double _GetGeoLocationAccuracy()
        {
            switch (Device.RuntimePlatform)
            {
                case "Android":
                    return 100;
                case "iOS":
                    return 250;
                default:
                    return 100;
            }
        }

        private void _AskForPermissionToAccessLocation()
        {
            // The alert and the permission request run on the main thread. On Android an
            // explanation alert is shown and awaited before the system request.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await App.Current.MainPage.DisplayAlert(AppResources.SettingsPermissionNeeded, AppResources.AllowAccessLocationReason, "OK");
                    }

                    Dictionary<Permission, PermissionStatus> locationStatuses = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    // A missing location entry in the result dictionary counts as not granted.
                    bool isLocationPermissionGranted = locationStatuses.ContainsKey(Permission.Location) && locationStatuses[Permission.Location] == PermissionStatus.Granted;

                    if (isLocationPermissionGranted)
                    {
                        // Re-entering the public method repeats the connectivity and permission
                        // checks; with no stored locations this leads to OnPromptForAddress rather
                        // than a search.
                        SearchForPeopleNearby(SearchType.PeopleNearbyAndNeighbors);
                    }
                    else
                    {
                        OnUnableToAccessLocation?.Invoke(this, null);
                    }
                }
                catch (Exception) { }
            });
        }

        private void StartTimeout(int timeoutSeconds, SearchType type)
        {
            // The generation is captured in the closure; any later StartTimeout call changes
            // _searchGeneration, which turns this timer into a no-op.
            int generation = ++_searchGeneration;
            Device.StartTimer(TimeSpan.FromSeconds(timeoutSeconds), () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (generation != _searchGeneration)
                    {
                        return;
                    }

                    // Set even if a reply was already handled; a reply that was handled first has
                    // already been shown, and any later reply is ignored.
                    _didTimeout = true;

                    if (!_didReceiveResponse)
                    {
                        UserDialogs.Instance.HideLoading();
                        NoUsersFound?.Invoke(this, type);
                    }
                });

                // Returning false makes Device.StartTimer fire only once.
                return false;
            });
        }

        private void OnListReceived(object sender, List<RecommendedUserEventArgs> list)
        {
            try
            {
                // Drops duplicate Jids within this reply, keeping the first entry for each. This
                // runs on the callback's thread before the switch to the main thread.
                list = list.GroupBy(x => x.RecommendedUserJid).Select(y => y.First()).ToList();

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        _didReceiveResponse = true;

                        // A reply that arrives after the timer fired is marked as received but not
                        // shown, because NoUsersFound has already been raised.
                        if (!_didTimeout)
                        {
                            UserDialogs.Instance.HideLoading();

                            if (list.Count == 0)
                            {
                                NoUsersFound?.Invoke(this, _lastSearchType);
                            }
                            else
                            {
                                // UserList is not cleared, so this reply's entries are appended to
                                // earlier results; existingCount marks where the new entries
                                // start.
                                int existingCount = UserList.Count;
                                foreach (RecommendedUserEventArgs item in list)
                                {
                                    // Entries without a location are skipped entirely.
                                    if (!string.IsNullOrWhiteSpace(item.RecommendedUserLocation))
                                    {
                                        ImageSource imageSource;

                                        if (!string.IsNullOrWhiteSpace(item.RecommendedUserAvatarUrl))
                                        {
                                            imageSource = XmppVCardHelper.GetCachedAvatar(ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(item.RecommendedUserAvatarUrl));
                                        }
                                        else
                                        {
                                            imageSource = AvatarManager.Instance.DefaultAvatarImageSource;
                                        }

                                        // MobileNumber takes the part of the Jid before '@', for
                                        // example 12345 from 12345@host.
                                        UserList.Add(new RecommendedUser
                                        {
                                            DisplayName = item.RecommendedUserDisplayName,
                                            AvatarUrl = item.RecommendedUserAvatarUrl,
                                            BareJid = item.RecommendedUserJid,
                                            IsNotElroniaUser = false,
                                            MobileNumber = item.RecommendedUserJid.Split('@')[0],
                                            AvatarImageSource = imageSource,
                                            Location = item.RecommendedUserLocation,
                                        });
                                    }
                                }

                                // Only the new users are padded. An earlier entry already padded
                                // to 0005.3 would parse as 5.3 again and gain three more zeros.
                                foreach (RecommendedUser user in UserList.Skip(existingCount))
                                {
                                    // A non-numeric location leaves the parsed value at 0, so that
                                    // location, like any value of 1000 or more, keeps its text
                                    // unchanged.
                                    double.TryParse(user.Location, out double recommendedUserLocationDouble);

                                    // Left-padding to four integer digits makes string order
                                    // follow numeric order: 5.3 becomes 0005.3, 42 becomes 0042
                                    // and 250 becomes 0250, and all of them sort before 1500.
                                    if (recommendedUserLocationDouble > 0 && recommendedUserLocationDouble < 10)
                                    {
                                        user.Location = "000" + user.Location;
                                    }
                                    else if (recommendedUserLocationDouble >= 10 && recommendedUserLocationDouble < 100)
                                    {
                                        user.Location = "00" + user.Location;
                                    }
                                    else if (recommendedUserLocationDouble >= 100 && recommendedUserLocationDouble < 1000)
                                    {
                                        user.Location = "0" + user.Location;
                                    }
                                }

                                // Assigning through the setter raises PropertyChanged for
                                // UserList, so bound views pick up the new sorted collection.
                                UserList = new ObservableCollection<RecommendedUser>(UserList.OrderBy(x => x.Location).Distinct().ToList());

                                foreach (RecommendedUser user in UserList)
                                {
                                    System.Diagnostics.Debug.WriteLine("UserList - user.DisplayName: " + user.DisplayName);
                                    System.Diagnostics.Debug.WriteLine("UserList - user.Location: " + user.Location);
                                }

                                // Raised with _lastSearchType, the type recorded when the search
                                // was started.
                                UserListReceived?.Invoke(this, _lastSearchType);
                            }
                        }
                    }
                    catch (Exception) { }
                });
            }
            catch (Exception) { }
        }
    }
}
