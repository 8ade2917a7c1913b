/*
 * Holds the static JPush registration hook that PushNotification_Droid calls when FCM is not
 * chosen.
 */
namespace Elronia.Droid.PushNotification
{
    public class JPushHelper
    {
        public static void RegisterJPush()
        {
        }
    }
}
