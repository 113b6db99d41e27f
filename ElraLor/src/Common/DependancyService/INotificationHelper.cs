/*
 * Platform hook to register or unregister for push notifications and set a count.
 */
namespace ElraLor.Common.DependancyService
{
    public interface INotificationHelper
    {
        void RegisterForPushNotifications();

        void UnregisterForPushNotifications();

        void UpdateNotificationCount(int number);
    }
}
