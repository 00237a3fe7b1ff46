using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;

namespace RenlaVik.Helpers
{
    public class NotificationHelper
    {
        public NotificationHelper()
        {
        }

        public static void CheckNotificationPermission()
        {
            try
            {
                // The permission result is ignored; failure is only logged.
                DependencyService.Get<INotificationManager>().InitializePermission(
                    result =>
                    {
                    });
            }
            catch(Exception e)
            {
                Console.WriteLine("CheckNotificationPermission pra error: " + e.ToString());
            }
        }

        /// <summary>
        /// Asks the server for the signed-in user's notifications sent after the last one it gave
        /// (PreferencesHelper.NotiFetchDateTime; all of them the first time), keeps them in the
        /// local database and updates the unread marks. False when the server gave no answer.
        /// </summary>
        public static async Task<bool> FetchNewNotificationsAsync()
        {
            try
            {
                if (AdminSettings.User == null || string.IsNullOrEmpty(AdminSettings.User.UserId))
                {
                    return false;
                }

                var apiParams = new GetNotificationsParams
                {
                    UserId = AdminSettings.User.UserId,
                    SendDateTime = PreferencesHelper.NotiFetchDateTime
                };
                var notifications = await new APIConnector().GetNotificationsAsync(apiParams);
                if (notifications == null)
                {
                    return false;
                }
                if (notifications.Count > 0)
                {
                    await App.Database.SaveNotificationsAsync(notifications);
                    // The server's own time of the newest one, so the next call asks only for later ones.
                    PreferencesHelper.NotiFetchDateTime = notifications.Max(n => n.SendDateTime).ToString(AdminSettings.SendDateFormat, CultureInfo.InvariantCulture);
                }
                await UpdateUnreadCountAsync();
                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Counts the user's unread notifications on the device: the menu tile's badge shows while
        /// there are any, and the app icon's badge shows the count.
        /// </summary>
        public static async Task<int> UpdateUnreadCountAsync()
        {
            int unreadCount = 0;
            try
            {
                if (AdminSettings.User != null && int.TryParse(AdminSettings.User.UserId, out var userId))
                {
                    unreadCount = await App.Database.GetUnreadNotificationCountAsync(userId);
                }
                PreferencesHelper.IsNotiBadgeVisible = unreadCount > 0;
                DependencyService.Get<INotificationManager>()?.UpdateNotificationBadgeCount(unreadCount);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return unreadCount;
        }
    }
}
