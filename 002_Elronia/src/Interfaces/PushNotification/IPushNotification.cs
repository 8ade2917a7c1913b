/*
 * Sets up push notifications, shows local notifications by id, title and message, and raises,
 * lowers, sets or resets the badge count.
 */
namespace Interfaces.PushNotification
{
    public interface IPushNotification
    {
        void InitializePushNotifications();
        void ShowLocalNotification(int id, string title, string message);
        void IncrementBadgeCount();
        void ResetBadgeCount();
        void SetBadgeCount(int count);
        void SubtractFromBadgeCount(int count);
    }
}
