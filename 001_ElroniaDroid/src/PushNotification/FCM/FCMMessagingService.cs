/*
 * Two Firebase services. The first turns each incoming message into a system notification that
 * reopens MainActivity. The second saves a refreshed registration token and passes it to
 * Utils.SendRegistrationToAppServer, which registers the device again. Title and body come only
 * from the data payload, with defaults when either is blank.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Iid;
using FirebaseAndroidMessaging = Firebase.Messaging;
using Android.Util;
using Plugin.CurrentActivity;
using Elronia.Helpers;
using Elronia.Resx;

namespace Elronia.Droid.PushNotification.FCM
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseNotificationService : FirebaseAndroidMessaging.FirebaseMessagingService
    {
        /// <summary>
        /// FirebaseAndroidMessaging.FirebaseMessagingService Overridden Methods
        /// </summary>
        public override void OnMessageReceived(FirebaseAndroidMessaging.RemoteMessage message)
        {
            string title;
            // TryGetValue leaves title null when the key is absent; the blank check below then
            // supplies the brand name.
            message.Data.TryGetValue("title", out title);

            string body;
            message.Data.TryGetValue("body", out body);

            if (string.IsNullOrWhiteSpace(title))
                title = AppResources.BrandName;

            if (string.IsNullOrWhiteSpace(body))
                body = "New message";

            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop clears activities above an existing MainActivity, so tapping returns to it
            // instead of stacking another copy.
            intent.AddFlags(ActivityFlags.ClearTop);
            // OneShot lets this pending intent be sent only once.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

            AndroidX.Core.App.NotificationCompat.Builder notificationBuilder;
            // Android 8.0+ shows the notification only if the "elronia_channel_id" channel
            // exists.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                notificationBuilder = new AndroidX.Core.App.NotificationCompat.Builder(this, "elronia_channel_id")
                    .SetContentTitle(title)
                    .SetContentText(body)
                    .SetContentIntent(pendingIntent)
                    .SetSmallIcon(Resource.Drawable.ico)
                    .SetAutoCancel(true);
            }
            else
            {
                notificationBuilder = new AndroidX.Core.App.NotificationCompat.Builder(this)
                    .SetContentTitle(title)
                    .SetContentText(body)
                    .SetContentIntent(pendingIntent)
                    .SetSmallIcon(Resource.Drawable.ico)
                    .SetAutoCancel(true);
            }

            var notificationManager = NotificationManager.FromContext(this);

            // Every notification uses id 0, so a new message replaces the previous one instead of
            // adding another.
            notificationManager.Notify(0, notificationBuilder.Build());
        }
    }

    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseRegistrationService : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            // Reads the current instance-ID token, which this callback receives whenever the token
            // changes.
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Settings.FcmToken = refreshedToken;

            Utils.SendRegistrationToAppServer(refreshedToken);
        }
    }
}
