/*
 * Backs the saved-addresses page, working on the shared LocationManager.Instance.Locations
 * collection and the local ElroniaDB. It pulls addresses from the server, deletes an address after
 * confirmation, and verifies an address against the device's current position. Sync and deletion
 * run asynchronously through App.XmppHelper callbacks, and changes to the bound collection are
 * posted to the main thread so the list view updates. During sync, two flags are shared between a
 * 10-second timer and the server callback, so whichever comes first decides and late results are
 * dropped.
 */
using Acr.UserDialogs;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    public class MyAddressesViewModel : BaseViewModel
    {
        #region Properties

        public LocationManager LocationManagerReference
        {
            get
            {
                return _locationManagerReference;
            }
            set
            {
                _locationManagerReference = value;
                OnPropertyChanged("LocationManagerReference");
            }
        }

        public string DeleteItemText
        {
            get
            {
                return _deleteItemText;
            }
            set
            {
                _deleteItemText = value;
                OnPropertyChanged("DeleteItemText");
            }
        }

        public Command RemoveAddressCommand { get; set; }

        #endregion

        #region Private variables

        private LocationManager _locationManagerReference;

        /// <summary>
        /// Set by the timer in AttemptToSyncLocations; once it is true, a later server reply is
        /// ignored.
        /// </summary>
        private bool _didTimeoutSyncingLocations;

        /// <summary>
        /// Set by the server callback; once it is true, the timer no longer hides the dialog.
        /// </summary>
        private bool _didSyncLocations;

        private string _deleteItemText;

        #endregion

        #region Constructor

        public MyAddressesViewModel()
        {
            _locationManagerReference = LocationManager.Instance;
            _deleteItemText = AppResources.Delete;
            // The command parameter is expected to be the address's BaiduName; a parameter of
            // another type throws in the cast and is caught here.
            RemoveAddressCommand = new Command((args) =>
            {
                try
                {
                    RemoveAddress((string)args);

                }
                catch (Exception ex)
                {
                }
            });
        }

        #endregion

        #region Public methods

        public void AttemptToSyncLocations()
        {
            // Both flags are reset so the outcome of an earlier attempt doesn't affect this one.
            _didTimeoutSyncingLocations = false;
            _didSyncLocations = false;
            UserDialogs.Instance.ShowLoading(AppResources.PleaseWaitWithEllipsis, MaskType.Black);
            // Set timer to hide dialog after 10 seconds
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                // If the reply has already arrived, its callback has hidden the dialog; otherwise
                // the timeout hides it and marks this attempt as timed out.
                _didTimeoutSyncingLocations = true;
                if (!_didSyncLocations)
                {
                    UserDialogs.Instance.HideLoading();
                }
                return false;
            });
            // Start a task to get locations from server
            App.XmppHelper.GetAddresses((s, e) =>
            {
                // Set even when the reply is late. In that case the results are dropped and
                // Settings.DidSyncLocations keeps its previous value.
                _didSyncLocations = true;
                if (!_didTimeoutSyncingLocations)
                {
                    Settings.DidSyncLocations = true;
                    UserDialogs.Instance.HideLoading();
                    // Add to database and locationmanager on UI thread, to make sure update listview
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Each returned location is written to the database and appended to the
                        // shared collection in the order received.
                        foreach (Location location in e)
                        {
                            App.ElroniaDB.AddLocation(location);
                            LocationManager.Instance.Locations.Add(location);
                        }
                    });
                }
            });
        }

        public void RemoveAddress(string baiduName)
        {
            try
            {
                // Looked up before the dialog opens. If no address has that name, a null location
                // reaches the other overload, whose catch logs the resulting exception.
                Location location =
                    LocationManager.Instance.Locations.Where((x) => { return x.BaiduName == baiduName; }).FirstOrDefault();

                // The confirmation is shown on the main thread, so this method returns before the
                // user answers.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bool didTapYes = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(baiduName, AppResources.DeleteAddressConfirmation, AppResources.Delete, AppResources.Cancel);
                    if (didTapYes)
                    {
                        RemoveAddress(location);
                    }
                });
            }
            catch (Exception ex)
            {

            }
        }

        public void RemoveAddress(Location location)
        {
            try
            {
                // Fetched again by Id, so the instance that is marked and later removed is the one
                // held in the shared collection.
                Location itemToRemove =
                    LocationManager.Instance.Locations.Where((x) => { return x.Id == location.Id; }).FirstOrDefault();
                // The record is marked and stored before the server request. It is deleted from
                // the database and the list only when the server reports success; otherwise it
                // stays marked.
                itemToRemove.IsMarkedForDeletion = true;
                App.ElroniaDB.AddLocation(itemToRemove);

                App.XmppHelper.RemoveAddress(itemToRemove, (s, e) =>
                {
                    if (e)
                    {
                        // Remove from database and location manager on UI thread, to make sure update listview
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            App.ElroniaDB.DeleteLocation(itemToRemove.Id);
                            LocationManager.Instance.Locations.Remove(itemToRemove);

                        });
                    }
                });
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MyAddressesViewModel - RemoveAddress ERROR[1]: " + ex.Message);
            }
        }

        public async void VerifyAddress(string baiduName)
        {
            // Only a permission that is already granted goes on to measuring; any other status
            // leads to the prompt in the else branch.
            var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (permissionStatus == PermissionStatus.Granted)
            {
                // Requests a position with the platform accuracy from _GetGeoLocationAccuracy and
                // a limit of 15000.
                Position position = await DeviceControlManager.Instance.GetGeolocationAsync(_GetGeoLocationAccuracy(), 15000);
                
                Location location =
                    LocationManager.Instance.Locations.Where((x) => { return x.BaiduName == baiduName; }).FirstOrDefault();
                // An address that is already verified only repeats the toast; its coordinates are
                // not checked again.
                if (location.IsVerified)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.AddressVerified, 3);
                }
                else
                {
                    double latitude = location.Latitude;
                    double longitude = location.Longitude;
                    
                    // The distance is rounded up to the next multiple of 100 before comparing.
                    // 1401 becomes ceil(14.01)=15, i.e. 1500, and fails the check, while 1400
                    // stays 1400 and passes, so the effective limit is a raw distance of at most
                    // 1400.
                    int distanceBetweenPoints = 
                        ((int)Math.Ceiling(Utils.DistanceBetweenPoints(position.Latitude, position.Longitude, latitude, longitude) / 100) * 100);
                    
                    if (distanceBetweenPoints < 1500)
                    {
                        location.IsVerified = true;
                        // The verified flag is saved by writing the location back through
                        // AddLocation.
                        App.ElroniaDB.AddLocation(location);
                        DeviceControlManager.Instance.ShowToast(AppResources.AddressVerified, 3);
                    }
                    else
                    {
                        DeviceControlManager.Instance.ShowToast(AppResources.AddressNotVerified, 3);
                    }
                }
            }
            else
            {
                bool shouldOpenSettings = 
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                        AppResources.MyAddressesPageTitle, AppResources.NeedToAccessLocation, AppResources.Confirm, AppResources.Cancel);
                if (shouldOpenSettings)
                {
                    _AskForPermissionToAccessLocation();
                }
            }
        }

        /// <summary>
        /// Accuracy value passed to GetGeolocationAsync: 250 on iOS, and 100 on Android and every
        /// other platform.
        /// </summary>
        private double _GetGeoLocationAccuracy()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return 100;
                case Device.iOS:
                    return 250;
                default:
                    return 100;
            }
        }

        private void _AskForPermissionToAccessLocation()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // On iOS the app's settings page is opened instead of asking through
                    // RequestPermissionsAsync.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                        return;
                    }
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    // Counts as granted only when the results contain Location with Granted
                    // status; a granted request then asks for a position once.
                    if (results.ContainsKey(Permission.Location) && results[Permission.Location] == PermissionStatus.Granted)
                    {
                        await DeviceControlManager.Instance.GetGeolocationAsync(_GetGeoLocationAccuracy(), 15000);
                    }
                }
                catch (Exception ex)
                {

                }
            });
        }

        #endregion
    }
}
