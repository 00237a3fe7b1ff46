/*
 * Declares two contracts. One covers local notifications: initialization, scheduling that returns
 * an int, receiving, badge count, clearing, a permission callback and a received event. The other
 * checks whether notifications are enabled and opens the settings or network settings.
 */
using System;
namespace RenlaVik.Settings
{
    public interface INotificationManager
    {
        event EventHandler NotificationReceived;
        void Initialize();
        int ScheduleNotification(string title, string message, DateTime notifyTime);
        void ReceiveNotification(string title, string message);
        void UpdateNotificationBadgeCount(int count);
        void ClearNotifications();
        void InitializePermission(Action<bool> completion);
    }
    public interface INotificationStatusCheck
    {
        bool AreNotificationsEnabled();
        void OpenSettingsApp();
        void OpenNetworkSettings();
    }
}
