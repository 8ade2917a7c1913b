/*
 * Android implementation of IPushNotification, registered with the Xamarin.Forms
 * DependencyService. It chooses a push provider at start-up, shows local notifications, and keeps
 * the launcher badge in step with PushNotificationManager's unread count. The badge methods change
 * UnreadMessageCount first and then push that value through ShortcutBadger. Every public method
 * catches its exceptions, so failures never reach the caller; some log them, and the badge methods
 * drop them.
 */
using System;
using System.Collections.Generic;
using Interfaces.PushNotification;
using Plugin.CurrentActivity;
using Elronia.Managers;
using AndroidPushNotification = Android.OS.Build;
using AndroidX.Core.App;
using Android.App;
using Android.Content;
using ME.Leolin.Shortcutbadger;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.PushNotification.PushNotification_Droid))]
namespace Elronia.Droid.PushNotification
{
    /// <summary>
    /// Snake_case property names match the fields of a Baidu response and its bind and tag-list
    /// parameters. response_params is typed object, so its concrete shape is left open.
    /// </summary>
    public class BaiduResponse
    {
        public string request_id { get; set; }
        public object response_params { get; set; }
    }

    public class OnBindParams
    {
        public string appid { get; set; }
        public string channel_id { get; set; }
        public string user_id { get; set; }
    }

    public class OnListTagsParams
    {
        public int success_amount { get; set; }
        public IList<TagDetails> details { get; set; }
    }

    public class TagDetails
    {
        public string tag { get; set; }
        public string result { get; set; }
    }
    
    public class PushNotification_Droid : IPushNotification
    {
        /// <inheritdoc/>
        public void InitializePushNotifications()
        {
            try
            {
                // FCM is used when Play Services report success or the Play Store installed the
                // app; otherwise JPush. Both checks return false on error instead of throwing.
                if (Utils.IsGooglePlayServicesAvailable || Utils.IsInstalledFromGooglePlayStore)
                {
                    RegisterFcm();
                }
                else
                {
                    RegisterJPush();
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"PushNotification_Droid - InitializePushNotifications ERROR: {e.Message}");
            }
        }

        private void RegisterBaidu()
        {

        }

        private void RegisterFcm()
        {
            try
            {
                // The same registration call that Utils.SendRegistrationToAppServer makes when
                // FirebaseRegistrationService receives a new token.
                App.XmppHelper.RegisterDeviceForPushNotifications();
            }
            catch (Exception e)
            {
                
            }
        }

        private void RegisterJPush()
        {
            JPushHelper.RegisterJPush();
        }

        /// <inheritdoc/>
        public void ShowLocalNotification(int id, string title, string message)
        {
            try
            {
                // The badge goes up before the notification is built, so it still counts even if
                // building or posting then fails.
                IncrementBadgeCount();
                // Needs an activity tracked by CrossCurrentActivity; with none, reading
                // ApplicationContext throws, the error is logged, and nothing is shown.
                Intent intent = new Intent(CrossCurrentActivity.Current.Activity.ApplicationContext, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                PendingIntent pendingIntent = PendingIntent.GetActivity(CrossCurrentActivity.Current.Activity.ApplicationContext, 0, intent, PendingIntentFlags.OneShot);
                NotificationCompat.Builder notificationBuilder;
                //For sdk 26
                if ((Int32)AndroidPushNotification.VERSION.SdkInt >= 26)
                {
                    notificationBuilder = new NotificationCompat.Builder(CrossCurrentActivity.Current.Activity.ApplicationContext, "elronia_channel_id")
                    .SetContentTitle(title)
                    .SetContentText(message)
                    .SetContentIntent(pendingIntent)
                    .SetSmallIcon(Resource.Drawable.ico)
                    .SetAutoCancel(true);
                }
                else
                {
                    notificationBuilder = new NotificationCompat.Builder(CrossCurrentActivity.Current.Activity.ApplicationContext)
                    .SetContentTitle(title)
                    .SetContentText(message)
                    .SetContentIntent(pendingIntent)
                    .SetSmallIcon(Elronia.Droid.Resource.Drawable.ico)
                    .SetAutoCancel(true);
                }

                NotificationManager notificationManager = NotificationManager.FromContext(CrossCurrentActivity.Current.Activity.ApplicationContext);

                // Uses the same id 0 as FirebaseNotificationService, so local and push
                // notifications replace each other.
                notificationManager.Notify(0, notificationBuilder.Build());
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"PushNotification_Droid - ShowLocalNotification ERROR: {e.Message}");
            }        
        }

        /// <inheritdoc/>
        public void IncrementBadgeCount()
        {
            try
            {
                // The count lives in PushNotificationManager, and the badge only mirrors it.
                PushNotificationManager.Instance.UnreadMessageCount++;
                ShortcutBadger.ApplyCount(CrossCurrentActivity.Current.Activity.ApplicationContext, PushNotificationManager.Instance.UnreadMessageCount);
            }
            catch (Exception e)
            {
            }
        }

        /// <inheritdoc/>
        public void ResetBadgeCount()
        {
            try
            {
                PushNotificationManager.Instance.UnreadMessageCount = 0;
                ShortcutBadger.ApplyCount(CrossCurrentActivity.Current.Activity.ApplicationContext, 0);
            }
            catch (Exception e)
            {
            }
        }

        /// <inheritdoc/>
        public void SetBadgeCount(int count)
        {
            try
            {
                PushNotificationManager.Instance.UnreadMessageCount = count;
                ShortcutBadger.ApplyCount(CrossCurrentActivity.Current.Activity.ApplicationContext, count);
            }
            catch (Exception e)
            {
            }
        }

        /// <inheritdoc/>
        public void SubtractFromBadgeCount(int count)
        {
            try
            {
                // Zero or negative amounts leave both count and badge untouched. Example: 3 minus
                // 5 clamps to 0 rather than going negative; 5 minus 3 leaves 2.
                if (count > 0)
                {
                    if(PushNotificationManager.Instance.UnreadMessageCount < count)
                    {
                        PushNotificationManager.Instance.UnreadMessageCount = 0;
                    }
                    else
                    {
                        PushNotificationManager.Instance.UnreadMessageCount -= count;
                    }
                    ShortcutBadger.ApplyCount(CrossCurrentActivity.Current.Activity.ApplicationContext, PushNotificationManager.Instance.UnreadMessageCount);
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}
