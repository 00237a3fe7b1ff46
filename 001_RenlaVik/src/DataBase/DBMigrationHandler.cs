using System;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Models;

namespace RenlaVik.DataBase
{
    /// <summary>
    /// Moves data of older app versions into the current tables.
    /// </summary>
    public static class DBMigrationHandler
    {
        /// <summary>
        /// When the table of the older notification model (NotificationModel) is still there, its
        /// rows move into the NotificationModel_V2 table and the old table is dropped. A row that
        /// cannot be converted is left behind.
        /// </summary>
        public static async Task MigrateOldNotificationTable()
        {
            try
            {
                var connection = App.Database.Connection;
                var oldTableCount = await connection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = ?", nameof(NotificationModel));
                if (oldTableCount == 0)
                {
                    return;
                }

                var oldNotifications = await connection.Table<NotificationModel>().ToListAsync();
                foreach (var oldNotification in oldNotifications)
                {
                    try
                    {
                        var notification = new NotificationModel_V2();
                        notification.CopyOldValue(oldNotification);
                        await connection.InsertOrReplaceAsync(notification);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
                await connection.DropTableAsync<NotificationModel>();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
