/*
 * Supplies Android device facts to shared code through the Xamarin.Forms dependency service and
 * runs the app-rating prompt. The rating flow reads the shared App.AppRating record and the launch
 * count from Settings, and asks the user on the UI thread. It then saves the updated record
 * through App.ElroniaDB. After that it either opens the store page, or opens a chat with the
 * support account, creating and registering that room first when ChatManager does not hold it yet.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Plugin.CurrentActivity;
using Elronia.Helpers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.DeviceInformation_Droid))]
namespace Elronia.Droid.DependencyServices {
	public class DeviceInformation_Droid : IDeviceInformation {
		public int GetAndroidApiVersion() {
			// The SdkInt enum is cast to its API level number, for example 24, which matches the
			// numeric checks elsewhere.
			return (int) Android.OS.Build.VERSION.SdkInt;
		}


		public string GetDeviceNameAndModel() {
			try {
				string Manufacturer = Android.OS.Build.Manufacturer;
				string Model = Android.OS.Build.Model;

				// Avoids repeating the maker name. Manufacturer "Google" with Model "Google Pixel"
				// gives "GOOGLE PIXEL", while "samsung" with "SM-G991B" gives "SAMSUNG SM-G991B".
				// The prefix test is case-sensitive.
				if (Model.StartsWith(Manufacturer)) {
					return Model.ToUpper();
				} else {
					return (Manufacturer + " " + Model).ToUpper();
				}
			} catch (Exception e) {
				LogManager.Instance.Log("DeviceInformation_Droid - GetDeviceNameAndModel ERROR: " + e.Message);
				// Any failure yields an empty string, not null.
				return "";
			}
		}

		public String GetElroNiaVersion() {
			var _ctx = CrossCurrentActivity.Current.Activity.ApplicationContext;
			var packageManager = _ctx.PackageManager;
			var packageName = _ctx.PackageName;
			var info = packageManager.GetPackageInfo(packageName, 0);
			// Joins the version name and version code with a dot, so name "2.3" and code 41 give
			// "2.3.41".
			return string.Format("{0}.{1}", info.VersionName, info.VersionCode);
		}

		public bool IsiOS11OrHigher() {
			// no need to implement...
			return false;
		}

		public void RequestAppRatingReview(bool manuallyGoToAppStore) {
			// && binds tighter than ||, so a manual request goes ahead even when the record is
			// missing or already rated. Otherwise the record must exist and must not be rated yet.
			if (App.AppRating != null && !App.AppRating.DidRate || manuallyGoToAppStore) {
				Device.BeginInvokeOnMainThread(async () => {
					try {
						int lifetimeLaunchCount = int.Parse(Settings.AppLaunchCount);
						// True on exactly the third launch, or on any later launch once
						// HasAlottedTimePassed reports that 604800 has elapsed since the last
						// prompt.
						bool action1 = (lifetimeLaunchCount == 3 || (lifetimeLaunchCount > 3 && Elronia.Utils.HasAlottedTimePassed(App.AppRating.LastRequestReviewTimestamp, 604800)));
						// The manual path skips the launch checks and the prompt and goes straight
						// to the store.
						if (manuallyGoToAppStore) {
							App.AppRating.DidRate = true;
							App.ElroniaDB.AddAppRating(App.AppRating);
							NavigateToAppStore();
							return;
						}

						if (action1) {
							// Set before the prompt, but it reaches the database only through
							// AddAppRating in the branches below. A response that matches no
							// branch leaves it changed in memory only.
							App.AppRating.LastRequestReviewTimestamp = long.Parse(TimeStampManager.Instance.GetCurrentTimeStamp());

							var response = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(AppResources.AreYouEnjoyingElroNia, AppResources.Cancel, null,
								AppResources.ConfirmEnjoyElroNia, AppResources.DeclineEnjoyElroNia);

							if (response == AppResources.ConfirmEnjoyElroNia) {
								App.AppRating.DidRate = true;
								App.ElroniaDB.AddAppRating(App.AppRating);
								NavigateToAppStore();
							} else if (response == AppResources.Cancel) {
								// Cancel keeps DidRate false, so the prompt can appear again after
								// the next interval.
								App.ElroniaDB.AddAppRating(App.AppRating);
							} else if (response == AppResources.DeclineEnjoyElroNia) {
								App.AppRating.DidRate = true;
								App.ElroniaDB.AddAppRating(App.AppRating);

								const string elroniaSupportJid = "85200000000";

								// Compares only the user part of each room's bare JID, the text
								// before '@'.
								ChatRoom elroniaSupportChatRoom = ChatManager.Instance.ChatRooms.Where(x => x.FriendJidBare.Split('@')[0] == elroniaSupportJid).FirstOrDefault();
								if (elroniaSupportChatRoom == null) {
									elroniaSupportChatRoom = new ChatRoom {id = 0, LatestMessage = string.Empty, RoomName = "ElroNia Support", MyJidBare = App.User.JidBare, FriendJidBare = $"{elroniaSupportJid}@{Strings.Instance.ElroniaDomainName}"};
									App.ElroniaDB.AddChatRoom(elroniaSupportChatRoom);
									ChatManager.Instance.UpdateChatRoom(elroniaSupportChatRoom);
								}

								await ((VisualElement) App.Current.MainPage).Navigation.PushAsync(ChatPageHelper.CreateChatPage(elroniaSupportChatRoom));
							}
						}
					} catch (Exception) { }
				});
			}
		}

		/// <summary>
		/// NewTask is required because the activity is started from the application context rather
		/// than from an Activity. Failures, such as no app handling market: links, are swallowed.
		/// </summary>
		private void NavigateToAppStore() {
			try {
				Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + CrossCurrentActivity.Current.Activity.ApplicationContext.PackageName));
				intent.AddFlags(ActivityFlags.NewTask);
				CrossCurrentActivity.Current.Activity.ApplicationContext.StartActivity(intent);
			} catch (Exception) { }
		}
	}
}
