/*
 * Wraps the phone's hardware and platform services for the rest of the app: camera, photo, video
 * and file pickers, vibration, local notifications, toasts, geolocation, contacts and QR-code
 * scanning. Everything goes through the single Instance, so the throttle timestamps and the
 * geolocator-event flag are shared by all callers. Most device features first pass through
 * CheckPermissionStatus, which asks the user for access and may offer to open the app settings.
 * Failures are caught inside each method and end as null, false or an empty list rather than an
 * exception. The two scan methods push a ZXing scanner page and send each decoded QR code to the
 * web, login, contact or plain-text branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using EvriRiaAppServer;
using Interfaces.PushNotification;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
using Plugin.Vibrate;
using Elronia.Models;
using Elronia.Models.EmailModels;
using Elronia.Resx;
using Elronia.Templates;
using Elronia.ViewModels;
using Elronia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Elronia.Interfaces;
using Elronia.Models.Json;
using Elronia.Views.EmailViews;
using System.Collections;
using Application = Xamarin.Forms.Application;

namespace Elronia.Managers
{
    /// <summary>
    /// Inherits BaseViewModel so that properties such as AreNotificationsEnabled can raise change
    /// notifications to bound views.
    /// </summary>
    public class DeviceControlManager : BaseViewModel
    {
        #region Private Constants

        /// <summary>
        /// Minimum gap in milliseconds between non-forced vibrations, checked by CanVibrate. With a
        /// vibration at t=0, a call at t=2000 ms is skipped and a call at t=3000 ms goes through.
        /// </summary>
        private const int MIN_VIBRATION_INTERVAL = 3000;
        /// <summary>
        /// Minimum gap in milliseconds between local notifications, checked by CanNotify in the
        /// same way as the vibration gap.
        /// </summary>
        private const int MIN_NOTIFICATION_INTERVAL = 3000;

        #endregion


		#region Private Variables

		/// <summary>
		/// Created eagerly when the type is first used; with the private constructor this is the
		/// only instance.
		/// </summary>
		private static DeviceControlManager _instance = new DeviceControlManager();

        /// <summary>
        /// Both timestamps start at DateTime.MinValue, so the first vibration and the first
        /// notification always pass their interval check.
        /// </summary>
        private DateTime _lastVibrateTime;
        private DateTime _lastNotificationTime;
        private DateTime _lastToastTime;
        private bool _isCameraInitialized;
        /// <summary>
        /// Records whether LocationManager's handlers are attached to the geolocator, so they are
        /// added only once and removed only when they were added.
        /// </summary>
        private bool _areGeolocatorEventsAttached;
        /// <summary>
        /// These two fields mirror persisted settings and are loaded in the constructor; their
        /// setters write back through Helpers.Settings.
        /// </summary>
        private bool _isLaunchOnWindowsStartupEnabled;
        private bool _showEnableAutoLaunchButtonMainPage;

        #endregion


        #region Consturctors

        /// <summary>
        /// Reads the persisted flags once. Later changes made through the properties keep the field
        /// and the setting in step.
        /// </summary>
        private DeviceControlManager()
		{
			_isLaunchOnWindowsStartupEnabled = Helpers.Settings.IsLaunchOnWindowsStartEnabled;
            _showEnableAutoLaunchButtonMainPage = Helpers.Settings.ShowEnableAutoLaunchButtonMainPage;
        }

		#endregion


		#region Public Properties

		/// <summary>
		/// Global access point; every feature of this class is reached through this instance.
		/// </summary>
		public static DeviceControlManager Instance
		{
			get
			{
				return _instance;
			}
		}

		private string _deviceName = string.Empty;

		private bool _areNotificationsEnabled = true;

		/// <summary>
		/// Raises PropertyChanged only when the value actually changes, so assigning the same value
		/// twice notifies bindings once.
		/// </summary>
		public bool AreNotificationsEnabled
		{
			get
			{
				return _areNotificationsEnabled;
			}
			set
			{
				if (_areNotificationsEnabled != value)
				{
					_areNotificationsEnabled = value;
					OnPropertyChanged("AreNotificationsEnabled");
				}
			}
		}

		/// <summary>
		/// Starts at DateTime.MinValue, meaning no verification SMS has been sent yet in this
		/// session.
		/// </summary>
		public DateTime LastVerificationSmsSendTime { get; set; } = DateTime.MinValue;

		#region Implementation of Launch On Windows Startup
		/// <summary>
		/// The setter persists the choice and always hides the main-page auto-launch button, even
		/// when the feature is switched off.
		/// </summary>
		public bool IsLaunchOnWindowsStartupEnabled
		{
			get
			{
				return _isLaunchOnWindowsStartupEnabled;
			}
			set
			{
				_isLaunchOnWindowsStartupEnabled = value;
				OnPropertyChanged("IsLaunchOnWindowsStartupEnabled");
				Helpers.Settings.IsLaunchOnWindowsStartEnabled = value;

                // Goes through the property setter rather than the field, so this change is also
                // announced and saved to settings.
                ShowEnableAutoLaunchButtonMainPage = false;
            }
		}

		public bool ShowEnableAutoLaunchButtonMainPage
        {
			get
            {
				return _showEnableAutoLaunchButtonMainPage;
			}
			set
            {
				_showEnableAutoLaunchButtonMainPage = value;
				OnPropertyChanged("ShowEnableAutoLaunchButtonMainPage");
				// The value is saved immediately, so the button's visibility survives an app
				// restart.
				Helpers.Settings.ShowEnableAutoLaunchButtonMainPage = value;
			}
        }

		#endregion

		/// <summary>
		/// Static device information
		/// </summary>
		public string DeviceName
		{
			get
			{
				// Lazily asks the platform service for the name and model and caches it. An empty
				// or whitespace result is fetched again on the next read.
				if (string.IsNullOrWhiteSpace(_deviceName))
				{
					_deviceName = DependencyService.Get<IDeviceInformation>().GetDeviceNameAndModel();
				}
				return _deviceName;
			}
		}
		#endregion


		/// <summary>
		/// Returns the path of the captured JPEG, or null when permission is refused, no camera
		/// exists, capture is unsupported, the user cancels or an error occurs.
		/// </summary>
		public async Task<string> TakePhoto(int compressionQuality = 90)
		{
			LogManager.Instance.Log("DeviceControlManager - TakePhoto called");
			try
			{
				// The final true makes the helper show the "open settings" prompt when the camera
				// permission is denied.
				if (!await CheckPermissionStatus(Permission.Camera, AppResources.AllowAccessCamera, true, AppResources.AllowAccessCameraReason))
					return null;

				// Initialize is awaited before IsCameraAvailable is read, so the availability
				// check sees the initialized media plugin.
				if (!_isCameraInitialized)
				{
					await CrossMedia.Current.Initialize();
				}

				if(CrossMedia.Current.IsCameraAvailable)
                {
					// The timestamp becomes the file name, giving names like "<timestamp>.jpg" in
					// the Elronia folder.
					string name = TimeStampManager.Instance.GetCurrentTimeStamp();
					StoreCameraMediaOptions options = new StoreCameraMediaOptions();
					// Android and iOS get the compression quality, default 90. UWP gets only the
					// folder and file name. On any other platform the options stay at their
					// defaults.
					switch (Device.RuntimePlatform)
					{
						case Device.Android:
							options.CompressionQuality = compressionQuality;
							options.Directory = "Elronia";
							options.Name = name + ".jpg";
							break;
						case Device.iOS:
							options.CompressionQuality = compressionQuality;
							options.Directory = "Elronia";
							options.Name = name + ".jpg";
							break;
						case Device.UWP:
							options.Directory = "Elronia";
							options.Name = name + ".jpg";
							break;
					}

					MediaFile media = null;
					// When capture is unsupported, media stays null and the method falls through
					// to return null.
					if (CrossMedia.Current.IsTakePhotoSupported == true)
					{
						media = await CrossMedia.Current.TakePhotoAsync(options);
					}

					if (media != null)
						return media.Path;
                }
                else
                {
					// A missing camera is reported with a two-second toast instead of an
					// exception.
					DeviceControlManager.Instance.ShowToast(AppResources.CameraNotDetected, 2);
					return null;
                }

				return null;
			}
			catch (Exception e)
			{
				LogManager.Instance.Log("DeviceControlManager - TakePhoto ERROR: " + e.Message);
				return null;
			}
		}

		/// <summary>
		/// Picks one photo from the gallery and returns its path, or null when permission is
		/// refused, picking is unsupported, the user cancels or an error occurs.
		/// </summary>
		public async Task<string> PickPhoto(int compressionQuality = 90)
		{
			LogManager.Instance.Log("DeviceControlManager - PickPhoto called");
			try
			{

				if (!await CheckPermissionStatus(Permission.Photos, AppResources.AllowAccessPhotos, true, AppResources.AllowAccessPhotosReason))
					return null;

				PickMediaOptions options = new PickMediaOptions();
				// Compression is applied only on Android and iOS. UWP and other platforms keep the
				// default PickMediaOptions.
				switch (Device.RuntimePlatform)
				{
					case Device.Android:
					case Device.iOS:
						options.CompressionQuality = compressionQuality;
						break;
					case Device.UWP:
						break;
				}

				MediaFile media = null;
				if (CrossMedia.Current.IsPickPhotoSupported == true)
				{
					media = await CrossMedia.Current.PickPhotoAsync(options);
				}

				if (media != null)
					return media.Path;
                
				return null;
			}
			catch (Exception e)
			{
				LogManager.Instance.Log("DeviceControlManager - PickPhoto ERROR: " + e.Message);
				return null;
			}
		}


		/// <summary>
		/// async void, so callers cannot await it. It hands the selection limit to the platform
		/// media service, which opens a gallery, and gives nothing back to the caller.
		/// </summary>
		public async void PickMultiplePhotos(int maxSelection)
		{
			// Only Android checks the storage permission first. Other platforms open the gallery
			// without a permission check here.
			if (Device.RuntimePlatform == Device.Android)
			{
				if (await CheckPermissionStatus(Permission.Storage, AppResources.AllowAccessPhotos, true, AppResources.AllowAccessPhotosReason))
				{
					DependencyService.Get<IMediaService>().OpenPhotoGallery(maxSelection);
				}
			}
			else
			{
				DependencyService.Get<IMediaService>().OpenPhotoGallery(maxSelection);
			}
        }


		/// <summary>
		/// Returns the path of a chosen video, or null. iOS uses the platform file-picker service
		/// and the other platforms use the media plugin.
		/// </summary>
		public async Task<string> PickVideo()
		{
			LogManager.Instance.Log("DeviceControlManager - PickVideo called");
			try
			{

				if (!await CheckPermissionStatus(Permission.Photos, AppResources.AllowAccessPhotos, true, AppResources.AllowAccessPhotosReason))
					return null;

				// The permission check above runs on iOS as well, before the platform picker is
				// used.
				if (Device.RuntimePlatform == Device.iOS)
					return await DependencyService.Get<Elronia.Interfaces.EmailInterfaces.IDeviceFilePickerManager>().PickVideo();

			
				MediaFile media = null;
				LogManager.Instance.Log("PICK VIDEO - ABOUT TO PICK VIDEO");
				// When video picking is unsupported, media stays null and null is returned.
				if (CrossMedia.Current.IsPickVideoSupported == true)
				{
					media = await CrossMedia.Current.PickVideoAsync();
					LogManager.Instance.Log("PICK VIDEO - PICKED VIDEO: " + media.Path);
				}

				if (media != null)
					return media.Path;

				return null;
			}
			catch (Exception e)
			{
				LogManager.Instance.Log("DeviceControlManager - PickVideo ERROR: " + e.ToString());
				return null;
			}
		}

		/// <summary>
		/// Starts a file pick without returning a file. Android opens the platform picker service,
		/// iOS pushes a file-picking page, and UWP does nothing once permission is granted.
		/// </summary>
		public async Task PickFile()
		{
			try
			{
				if(!await CheckPermissionStatus(Permission.Storage,AppResources.AllowAccessStorage,true,AppResources.AllowAccessStorageReason))
				{
					return;
				}

				// The Android picker call is not awaited. The method returns while the picker is
				// still open, and the result is handled outside this method.
				if (Device.RuntimePlatform.Equals(Device.Android))
				{
					DependencyService
						.Get<Elronia.Interfaces.EmailInterfaces.IDeviceFilePickerManager>()
						.DeviceFilePicker();
				}

				// The iOS page is pushed on the current MainPage's navigation stack, so MainPage
				// needs to be inside a NavigationPage.
				if(Device.RuntimePlatform.Equals(Device.iOS))
				{
					await Application.Current.MainPage.Navigation.PushAsync(new PickDataBaseFileiOS
					{
						Title = AppResources.File
					});
				}
            }
			catch (Exception e)
			{
				
			}
		}

		/// <summary>
		/// Uses the Xamarin.Essentials FilePicker limited to the file types the media service
		/// allows. Returns the chosen FileResult, or null when permission is refused, the user
		/// cancels or an error occurs.
		/// </summary>
		public async Task<FileResult> PickFile2()
		{
			// If the runtime platform matches none of the cases below, the file-type map is keyed
			// by this default value.
			DevicePlatform devicePlatform = default;
			try
			{
				if(!await CheckPermissionStatus(Permission.Storage,AppResources.AllowAccessStorage,true,AppResources.AllowAccessStorageReason))
				{
					return null;
				}


				// The allowed types come from the platform media service as one list, which is
				// registered under the current platform only.
				var customFileTypes = DependencyService.Get<IMediaService>()
					.GetFileAllowedString();

				switch (Device.RuntimePlatform)
				{
					case Device.Android:
						{
							devicePlatform = DevicePlatform.Android;
							break;
						}
					case Device.iOS:
						{
							devicePlatform = DevicePlatform.iOS;
							break;
						}
					case Device.UWP:
						{
							devicePlatform = DevicePlatform.UWP;
							break;
						}
				}


				// The picker shows only files whose types appear in that single-platform
				// dictionary.
				var result = await FilePicker.PickAsync(new PickOptions
				{
					FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
					{
						{ devicePlatform,customFileTypes }
					}),
					PickerTitle = "Select a file"
				});
				return result;
			}
			catch (Exception e)
			{
				return null;
			}
        }


		

		/// <summary>
		/// Vibrates for at most 500 ms. Unless forced, it obeys the user's vibration setting and
		/// the 3-second throttle.
		/// </summary>
		public void Vibrate(int milliseconds, bool forceVibrate = false)
		{
			try
			{
				// With forceVibrate false and vibration turned off in settings, nothing happens
				// and the timestamp is left unchanged.
				if (!forceVibrate && !Helpers.Settings.VibrationSetting)
					return;
				// A forced call skips the throttle check but still resets the timestamp below,
				// which delays the next unforced vibration.
				if(forceVibrate || CanVibrate())
				{
					// Long requests are clamped, for example 1200 becomes 500 ms. Zero or negative
					// values are passed on unchanged.
					if(milliseconds > 500)
					{
						milliseconds = 500;
					}
					CrossVibrate.Current.Vibration(TimeSpan.FromMilliseconds(milliseconds));
					_lastVibrateTime = DateTime.UtcNow;
				}
			}
			catch (Exception e)
			{
				LogManager.Instance.Log("DeviceControlManager - Vibrate ERROR: " + e.Message);
			}
		}

		/// <summary>
		/// Returns true once at least MIN_VIBRATION_INTERVAL ms have passed since the last
		/// vibration. Any error is logged and counts as not allowed.
		/// </summary>
		private bool CanVibrate()
		{
			bool canVibrate;
			try
			{
				_ = _lastVibrateTime;
				// Uses UTC on both sides, so clock-zone changes do not distort the gap.
				if (((DateTime.UtcNow - _lastVibrateTime).TotalMilliseconds >= MIN_VIBRATION_INTERVAL))
					canVibrate = true;
				else
					canVibrate = false;
			}
			catch (Exception e)
			{
				LogManager.Instance.Log("DeviceControlManager - CanVibrate ERROR: " + e.Message);
				canVibrate = false;
			}
			return canVibrate;
		}

		/// <summary>
		/// Shows one local notification for a chat message, titled with the brand name. It is
		/// skipped entirely when another notification was shown less than 3 seconds earlier.
		/// </summary>
		public void HandleNotification(int id, string name, ChatMessage message)
		{
			try
			{
				if (CanNotify())
				{ 
					// The branches are checked in order: email, then location subject, then file
					// subject, then the plain message text prefixed with the sender name. An email
					// that also has a location subject is therefore shown as email.
					if(message.IsEmail)
					{
						DependencyService.Get<IPushNotification>().ShowLocalNotification(id, AppResources.BrandName, AppResources.Email);
					}
					else if (message.Subject == Strings.Instance.XmppSubjectLocation)
					{
						DependencyService.Get<IPushNotification>().ShowLocalNotification(id, AppResources.BrandName, name + ": " + AppResources.LocationPushNotification);
					}
					else if (message.Subject == Strings.Instance.XmppSubjectFile)
					{
						DependencyService.Get<IPushNotification>().ShowLocalNotification(id, AppResources.BrandName, name + ": [" + AppResources.File + "]");
					}
					else
					{
						DependencyService.Get<IPushNotification>().ShowLocalNotification(id, AppResources.BrandName, name + ": " + message.Message);
					}

					// Only a notification actually shown moves the throttle forward. Skipped calls
					// do not extend the quiet period.
					_lastNotificationTime = DateTime.UtcNow;
				}
			}
			catch (Exception e)
			{
				LogManager.Instance.Log("DeviceControlManager -  HandleLocalNotification ERROR: " + e.Message);
			}
		}

		/// <summary>
		/// Notifies about an email using the sender name as title and the subject as body, subject
		/// to the same 3-second throttle as chat notifications.
		/// </summary>
		public void HandleEmailMessageNotification(int id, string name, Elronia.Models.EmailModels.EmailMessage emailMessage)
		{
			try
			{
				if (CanNotify())
				{
					//If no chat room is open, create a system notification.
					if (ChatManager.Instance.CurrentChatRoom == null)
					{
						DependencyService.Get<IPushNotification>().ShowLocalNotification(id, name, emailMessage.Subject);
					}

					// This timestamp moves even when a chat room is open and nothing is shown, so
					// another notification within 3 seconds is still suppressed.
					_lastNotificationTime = DateTime.UtcNow;
				}
			}
			catch (Exception e)
			{
				LogManager.Instance.Log("DeviceControlManager -  HandleEmailMessageNotification ERROR: " + e.Message);
			}
		}



		/// <summary>
		/// Returns true once at least MIN_NOTIFICATION_INTERVAL ms have passed since the last
		/// notification. Errors count as not allowed.
		/// </summary>
		private bool CanNotify()
		{
			bool canVibrate;
			try
			{
				_ = _lastNotificationTime;
				if (((DateTime.UtcNow - _lastNotificationTime).TotalMilliseconds >= MIN_NOTIFICATION_INTERVAL))
					canVibrate = true;
				else
					canVibrate = false;
			}
			catch (Exception e)
			{
				LogManager.Instance.Log("DeviceControlManager - CanNotify ERROR: " + e.Message);
				canVibrate = false;
			}
			return canVibrate;
		}

		/// <summary>
		/// Shows a short message on the main thread, so it can be called from any thread. The
		/// seconds value is used only off Android.
		/// </summary>
		public void ShowToast(string message, double seconds = 2)
		{
			_lastToastTime = DateTime.UtcNow;
			Device.BeginInvokeOnMainThread(() =>
			{
				// Android uses the platform toast service with only the message text. Other
				// platforms build an Acr.UserDialogs toast.
				if (Device.RuntimePlatform == Device.Android)
				{
					DependencyService.Get<IToastNotification>().ShowToast(string.Empty, message, string.Empty);
				}
				else
				{
					var toastConfig = new ToastConfig(message);
					// Alpha 204 of 255 gives black at about 80% opacity behind white text.
					toastConfig.BackgroundColor = System.Drawing.Color.FromArgb(204, 0, 0, 0);
					toastConfig.Duration = TimeSpan.FromSeconds(seconds);
					toastConfig.MessageTextColor = System.Drawing.Color.White;
					UserDialogs.Instance.Toast(toastConfig);
				}
			});
		}

		/// <summary>
		/// Gets the geolocation async.
		/// 
		/// Location Manager can also provide location info for us.
		/// http://developer.xamarin.com/api/type/Android.Locations.LocationManager/
		/// 
		/// </summary>
		/// <returns>The geolocation async.</returns>
		public async Task<Plugin.Geolocator.Abstractions.Position> GetGeolocationAsync(double desiredAccuracyInMeters, int timeoutMillis)
		{
			try
			{
				// Returns null right away when the when-in-use location permission is not granted.
				if (!(await PermissionManager.CheckPermission<Xamarin.Essentials.Permissions.LocationWhenInUse>(AppResources.AllowAccessLocation)))
					return null;
				
				// Timeouts are kept within 1 to 30000 ms. For example 0, -5 or 45000 become 30000,
				// while 5000 stays as it is.
				if (timeoutMillis <= 0 || timeoutMillis > 30000)
					timeoutMillis = 30000;

				IGeolocator locator = CrossGeolocator.Current;
				locator.DesiredAccuracy = desiredAccuracyInMeters;
				// A cached fix is returned immediately when one exists, even if it is old. Only
				// when none exists does the code wait for a fresh reading.
				Plugin.Geolocator.Abstractions.Position position = await locator.GetLastKnownLocationAsync();
				if (position == null)
				{
					// If the wait times out or fails, the exception is caught below and the method
					// returns null.
					position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(timeoutMillis));
				}
				return position;
			}
			catch (Exception)
			{

			}
			return null;
		}

		/// <summary>
		/// Starts listening to location changes.
		/// </summary>
		/// <returns>True if listening is active.</returns>
		public async Task<bool> StartListeningToLocationAsync()
		{
			// Stays false unless the geolocator reports that listening actually started.
			bool success = false;

			try
			{
				// The last argument true makes a denial show the prompt that offers the app
				// settings.
				if (!await CheckPermissionStatus(Permission.Location, AppResources.AllowAccessLocation, true, AppResources.AllowAccessLocationReason))
				{
					return false;
				}

				// An already running listener counts as success and is left untouched, keeping its
				// current settings.
				if (CrossGeolocator.Current.IsListening)
				{
					return true;
				}

				//Then start listening
				CrossGeolocator.Current.DesiredAccuracy = 100;
				// Updates are requested at most every 2 minutes or every 100 m of movement, with
				// heading updates turned off.
				success = await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromMinutes(2), 100, false);
                if (success)
                {
					//If we were not listening before and now we started listening,
					//We should attach these events one time only, otherwise the event fies multiple times.
					if(!_areGeolocatorEventsAttached)
					{
						// The flag is set before subscribing, and StopListeningToLocationAsync
						// checks it before unsubscribing, so the handlers are never added twice.
						_areGeolocatorEventsAttached = true;
						CrossGeolocator.Current.PositionChanged += LocationManager.Instance.PositionChanged;
						CrossGeolocator.Current.PositionError += LocationManager.Instance.PositionError;
					}
				}
			}
			catch (Exception e)
			{
				LogManager.Instance.Log("DeviceControlManager - StartListeningToLocationAsync ERROR: " + e.Message);
			}
			return success;
		}

		/// <summary>
		/// Returns true when listening has stopped, or when the geolocator was not listening in the
		/// first place.
		/// </summary>
		public async Task<bool> StopListeningToLocationAsync()
		{
			bool success = false;
			try
			{
				if (CrossGeolocator.Current.IsListening)
				{
					success = await CrossGeolocator.Current.StopListeningAsync();
					
					// LocationManager's cached position is cleared only when the stop succeeded
					// and this class had attached the handlers.
					if (success && _areGeolocatorEventsAttached)
					{
						LocationManager.Instance.LastKnownPosition = null;
						_areGeolocatorEventsAttached = false;
						CrossGeolocator.Current.PositionChanged -= LocationManager.Instance.PositionChanged;
						CrossGeolocator.Current.PositionError -= LocationManager.Instance.PositionError;
					}
				}
				else
					success = true;
			}
			catch (Exception e)
			{
				LogManager.Instance.Log("DeviceControlManager - StopListeningToLocationAsync ERROR: " + e.Message);
			}
			return success;
		}

		/// <summary>
		/// Returns device contacts from the platform service, or an empty list when access is
		/// denied or reading fails, never null.
		/// </summary>
		public async Task<List<ElroniaContact>> ReadContactsFromDevice(bool shouldShowCustomPermissionMessage)
		{
			try
			{
				// When the flag is false an empty custom message is passed, and the permission
				// check receives no custom message text.
				if (await PermissionManager.CheckPermission<Xamarin.Essentials.Permissions.ContactsRead>(shouldShowCustomPermissionMessage ? AppResources.AllowElroNiaToReadContacts : string.Empty,AppResources.AllowElroNiaToReadContactsReason))
					return await DependencyService.Get<IGetContactList>().GetContacts();
				return new List<ElroniaContact>();
			}
			catch(Exception e)
			{
				return new List<ElroniaContact>();
			}
		}

		/// <summary>
		/// Returns true only when the permission is granted. UWP is treated as always granted, and
		/// any exception gives false.
		/// </summary>
		public async Task<bool> CheckPermissionStatus(Permission permissionType,string allowAccessMessage, bool showAllowAccessMessage = true, string firstTimeReasoning = "")
		{
			bool hasPermission = false;
			try
			{
				//	Windows Universal App have the permission by default, No need to check for Permission.
				if (Device.RuntimePlatform == Device.UWP)
					return true;

				Plugin.Permissions.Abstractions.PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(permissionType);
				// Unknown means the user has not been asked yet, so a request is made. Any other
				// status is used as it is.
				if (status == Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
				{
					// Only Android shows the explanation dialog before the system request, and
					// only when a reason text was supplied.
					if (Device.RuntimePlatform == Device.Android)
					{
						if (!string.IsNullOrWhiteSpace(firstTimeReasoning))
						{
							await Application.Current.MainPage.DisplayAlert(AppResources.SettingsPermissionNeeded, firstTimeReasoning, "OK");
						}
					}

					// The status is replaced with the answer for this one permission from the
					// request results.
					var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { permissionType });
					results.TryGetValue(permissionType, out status);
				}

				if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
				{
					if (showAllowAccessMessage)
					{
						// The settings prompt is posted to the main thread and not awaited, so the
						// method returns false before the user answers it.
						Device.BeginInvokeOnMainThread(async () =>
						{
							bool answer = await Application.Current.MainPage.DisplayAlert(AppResources.SettingsPermissionNeeded, allowAccessMessage, AppResources.OpenSettings, AppResources.Cancel);
							if (answer)
								CrossPermissions.Current.OpenAppSettings();
						});
					}
				}
				else
					hasPermission = true;
			}
			catch (Exception)
			{ 

			}
			return hasPermission;
		}

		/// <summary>
		/// Opens a camera scanner for QR codes on the main thread and sends the first code read to
		/// a web page, a desktop-login approval, an added contact or a text alert.
		/// </summary>
		public void ScanQRCode()
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					// Without camera permission no scanner page is pushed, and the denial prompt
					// is the only feedback.
					if (await CheckPermissionStatus(Permission.Camera, AppResources.AllowAccessCamera, true, AppResources.AllowAccessCameraReason))
					{
						// Only QR codes are decoded. TryHarder and TryInverted improve reading of
						// dense or light-on-dark codes at some speed cost.
						ZXingScannerPage scanPage = new ZXingScannerPage(
							new MobileBarcodeScanningOptions
							{
								AutoRotate = false,
								TryHarder = true,
								TryInverted = true,
								PossibleFormats = new List<ZXing.BarcodeFormat>
								{
								ZXing.BarcodeFormat.QR_CODE
								}
							},
							CommonTemplates.GetQRCodeCameraOverlay()
						)
						{
							BackgroundColor = Color.Black,
							Title = AppResources.ScanQRCode
						};

						scanPage.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
						// Captured by the scan handler. OnScanResult can fire for every frame that
						// decodes, so this guard lets only the first result go through.
						bool gotResult = false;
						scanPage.OnScanResult += (result) =>
						{
							if (!gotResult)
							{
								gotResult = true;
								// Stop analysis until we navigate away so we don't keep reading barcodes
								scanPage.PauseAnalysis();
								scanPage.IsScanning = false;

								// URL codes replace the scanner page with an in-app web view
								// showing that address.
								if (ChatUrlManager.Instance.IsUrl(result.Text))
								{
										Device.BeginInvokeOnMainThread(async () =>
										{
											await Application.Current.MainPage.Navigation.PopAsync();
											await Application.Current.MainPage.Navigation.PushAsync(new WebViewPage(result.Text, true));
										});
								}
								else if (result.Text.StartsWith("token: "))
								{
									Device.BeginInvokeOnMainThread(async () =>
									{
										// Text after the 7-character "token: " prefix is used as
										// the id, for example "token: abc" gives "abc".
										string anonymous_id = result.Text.Substring(7);
										string user_id = App.User.JidBare;
										bool allowLogin = await App.Current.MainPage.DisplayAlert(AppResources.Login, AppResources.AllowUWPLogin, AppResources.Confirm, AppResources.Cancel);
										if (allowLogin)
										{
											try
											{
												ElroniaAPI callApi = new ElroniaAPI();
												var jCom = JsonConvert.SerializeObject(new AllowLogin()
												{
													apikey = Strings.Instance.ElroNiaApiKey,
													anonymous_id = anonymous_id,
													user_id = user_id
												});
												// The serialized request is wrapped in an allowLogin
												// property before the server function is called.
												var result3 = await callApi.CallFunction("AllowUWPLogin", "{\"allowLogin\":" + jCom + "}", 15);
												var allowLoginResult = JsonConvert.DeserializeObject<AllowLogin_Result>(result3).ToString();
												// The scanner is popped before the success check, so
												// it closes on both success and failure.
												await Application.Current.MainPage.Navigation.PopAsync();
												// Success is detected by comparing the deserialized
												// result's ToString with the configured success
												// string.
												if (allowLoginResult == Strings.Instance.ElroNiaUWPSuccessLogin)
												{
													await Application.Current.MainPage.Navigation.PushAsync(new LoginSuccessPage());
													Instance.ShowToast(AppResources.LoginSuccessPageTitle, 2);
												}
												else
													Instance.ShowToast(AppResources.LoginFailed, 2);

											}
											catch (Exception e)
											{
												LogManager.Instance.Log("DeviceControlManager - IsMyQRCodeJsonData - " + e.ToString());
												await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Uknown format", "OK");
												await Application.Current.MainPage.Navigation.PopAsync();
											}
										}	
										else
										{
											await Application.Current.MainPage.Navigation.PopAsync();
										}
									});
								}
								else if (MyQRCodeViewModel.IsMyQRCodeJsonData(result.Text,out Elronia.Models.Json.MyQRCodeData myQRCodeData))
								{
									Device.BeginInvokeOnMainThread(async () =>
									{
										string phoneNumber = myQRCodeData.phonenum;
										string diplayName = myQRCodeData.displayname;
										string aliasName = myQRCodeData.aliasname;
										string phoneticName = myQRCodeData.phoneticname;
										try
										{
											// The contact is added from the QR data. The phonetic
											// name is read but not passed to AddContact.
											FriendManager.Instance.AddContact(phoneNumber, diplayName, aliasName, false, true, "", false);
											// The new contact is found again by mobile number.
											// Only when it is found does the scanner get replaced
											// by the contact page, otherwise the paused scanner
											// stays on screen.
											ElroniaContact contact = FriendManager.Instance.ContactList.Where(x => x.MobileNumber == phoneNumber).FirstOrDefault();
											if (contact != null)
											{

												gotResult = true;

												await Application.Current.MainPage.Navigation.PopAsync();
												await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(contact, true, false, false, -1, false));
											}
										}
										catch (Exception e)
										{
											LogManager.Instance.Log("DeviceControlManager - IsMyQRCodeJsonData - " + e.ToString());
										}
									});
								}
								else
								{
									Device.BeginInvokeOnMainThread(async () =>
									{
										bool isLogin = false;
										try
										{
											// Text that is not valid Base64 throws here, so the
											// catch pops the scanner and shows an error alert.
											var decode = System.Convert.FromBase64String(result.Text);
											string decodeResult = System.Text.Encoding.UTF8.GetString(decode, 0, decode.Length);

											// A decoded text that starts with the login-hash
											// prefix marks a login code. Any other decoded text
											// falls through to the plain-text alert.
											if (decodeResult.StartsWith(Strings.Instance.ElroNiaQRLoginHash))
											{
												isLogin = true;
											}

											await Application.Current.MainPage.Navigation.PopAsync();

											if (isLogin)
											{
												bool allowLogin = await Application.Current.MainPage.DisplayAlert(AppResources.Login, AppResources.AllowUWPLogin, AppResources.Confirm, AppResources.Cancel);
												if (allowLogin)
												{
													// The original scanned Base64 text is sent to the
													// server, not the decoded string, and the completion
													// callback does nothing.
													App.XmppHelper.SubmitQRLoginHashToServer(result.Text, async (s, e) =>
													{
													});
												}
											}
											else
												await Application.Current.MainPage.DisplayAlert(string.Empty, result.Text, AppResources.Confirm);


										}
										catch (Exception e)
										{
											// Errors thrown by the confirm dialog or the submit
											// also land here and pop the page once more.
											LogManager.Instance.Log("DeviceControlManager - ScanQRCode ERROR: " + e.ToString());
											await Application.Current.MainPage.Navigation.PopAsync();
											await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Uknown format", "OK");
										}
									});
								}
							}
							
						};

						await Application.Current.MainPage.Navigation.PushAsync(scanPage);
					}
				}
				catch (Exception e)
				{
					LogManager.Instance.Log("DeviceControlManager - ScanQRCode ERROR: " + e.Message);
				}
			});
			
		}

		/// <summary>
		/// Runs the same scanner set-up and result branches as ScanQRCode, with its own log
		/// messages.
		/// </summary>
		public void ScanQRCodeLogin()
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					if (await CheckPermissionStatus(Permission.Camera, AppResources.AllowAccessCamera, true, AppResources.AllowAccessCameraReason))
					{
						ZXingScannerPage scanPage = new ZXingScannerPage(
							new MobileBarcodeScanningOptions
							{
								AutoRotate = false,
								TryHarder = true,
								TryInverted = true,
								PossibleFormats = new List<ZXing.BarcodeFormat>
								{
								ZXing.BarcodeFormat.QR_CODE
								}
							},
							CommonTemplates.GetQRCodeCameraOverlay()
						)
						{
							BackgroundColor = Color.Black,
							Title = AppResources.ScanQRCode
						};

						scanPage.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
						// As in ScanQRCode, this guard keeps handling to the first decoded result
						// only.
						bool gotResult = false;
						scanPage.OnScanResult += (result) =>
						{
							if (!gotResult)
							{
								gotResult = true;
								// Stop analysis until we navigate away so we don't keep reading barcodes
								scanPage.PauseAnalysis();
								scanPage.IsScanning = false;

								if (ChatUrlManager.Instance.IsUrl(result.Text))
								{
									Device.BeginInvokeOnMainThread(async () =>
									{
										await Application.Current.MainPage.Navigation.PopAsync();
										await Application.Current.MainPage.Navigation.PushAsync(new WebViewPage(result.Text, true));
									});
								}
								else if (result.Text.StartsWith("token: "))
								{
									Device.BeginInvokeOnMainThread(async () =>
									{
										// Removes the 7-character "token: " prefix to get the id
										// sent for approval.
										string anonymous_id = result.Text.Substring(7);
										string user_id = App.User.JidBare;
										bool allowLogin = await App.Current.MainPage.DisplayAlert(AppResources.Login, AppResources.AllowUWPLogin, AppResources.Confirm, AppResources.Cancel);
										if (allowLogin)
										{
											try
											{
												ElroniaAPI callApi = new ElroniaAPI();
												var jCom = JsonConvert.SerializeObject(new AllowLogin()
												{
													apikey = Strings.Instance.ElroNiaApiKey,
													anonymous_id = anonymous_id,
													user_id = user_id
												});
												var result3 = await callApi.CallFunction("AllowUWPLogin", "{\"allowLogin\":" + jCom + "}", 15);
												var allowLoginResult = JsonConvert.DeserializeObject<AllowLogin_Result>(result3).ToString();
												await Application.Current.MainPage.Navigation.PopAsync();
												if (allowLoginResult == Strings.Instance.ElroNiaUWPSuccessLogin)
												{
													await Application.Current.MainPage.Navigation.PushAsync(new LoginSuccessPage());
													Instance.ShowToast(AppResources.LoginSuccessPageTitle, 2);
												}
												else
													Instance.ShowToast(AppResources.LoginFailed, 2);

											}
											catch (Exception e)
											{
												LogManager.Instance.Log("DeviceControlManager - IsMyQRCodeJsonData - " + e.ToString());
												await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Uknown format", "OK");
												await Application.Current.MainPage.Navigation.PopAsync();
											}
										}
										else
										{
											await Application.Current.MainPage.Navigation.PopAsync();
										}
									});
								}
								else if (MyQRCodeViewModel.IsMyQRCodeJsonData(result.Text, out Elronia.Models.Json.MyQRCodeData myQRCodeData))
								{
									Device.BeginInvokeOnMainThread(async () =>
									{
										string phoneNumber = myQRCodeData.phonenum;
										string diplayName = myQRCodeData.displayname;
										string aliasName = myQRCodeData.aliasname;
										string phoneticName = myQRCodeData.phoneticname;
										try
										{
											FriendManager.Instance.AddContact(phoneNumber, diplayName, aliasName, false, true, "", false);
											ElroniaContact contact = FriendManager.Instance.ContactList.Where(x => x.MobileNumber == phoneNumber).FirstOrDefault();
											if (contact != null)
											{

												gotResult = true;

												await Application.Current.MainPage.Navigation.PopAsync();
												await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(contact, true, false, false, -1, false));
											}
										}
										catch (Exception e)
										{
											LogManager.Instance.Log("DeviceControlManager - IsMyQRCodeJsonData - " + e.ToString());
										}
									});
								}
								else
								{
									Device.BeginInvokeOnMainThread(async () =>
									{
										bool isLogin = false;
										try
										{
											// A scan that is neither a URL, a token, contact JSON
											// nor valid Base64 fails here, and the catch closes
											// the scanner with an error.
											var decode = System.Convert.FromBase64String(result.Text);
											string decodeResult = System.Text.Encoding.UTF8.GetString(decode, 0, decode.Length);

											if (decodeResult.StartsWith(Strings.Instance.ElroNiaQRLoginHash))
											{
												isLogin = true;
											}

											await Application.Current.MainPage.Navigation.PopAsync();

											if (isLogin)
											{
												bool allowLogin = await Application.Current.MainPage.DisplayAlert(AppResources.Login, AppResources.AllowUWPLogin, AppResources.Confirm, AppResources.Cancel);
												if (allowLogin)
												{
													App.XmppHelper.SubmitQRLoginHashToServer(result.Text, async (s, e) =>
													{
													});
												}
											}
											else
												await Application.Current.MainPage.DisplayAlert(string.Empty, result.Text, AppResources.Confirm);


										}
										catch (Exception e)
										{
											LogManager.Instance.Log("DeviceControlManager - ScanQRCodeLogin ERROR: " + e.ToString());
											await Application.Current.MainPage.Navigation.PopAsync();
											await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Uknown format", "OK");
										}
									});
								}
							}

						};

						// The scanner is pushed only after its result handler is attached, so no
						// scan can arrive before the handler is in place.
						await Application.Current.MainPage.Navigation.PushAsync(scanPage);
					}
				}
				catch (Exception e)
				{
					LogManager.Instance.Log("DeviceControlManager - ScanQRCodeLogin ERROR: " + e.Message);
				}
			});

		}
	}
}
