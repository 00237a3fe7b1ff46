using System.Collections.Generic;
using System.Threading.Tasks;
using RenlaVik.Models;
using SQLite;

namespace RenlaVik.DataBase
{
    /// <summary>
    /// The app's local database (sqlite): the notifications kept on the device.
    /// </summary>
    public class DataBaseHandler
    {
        #region Fields
        private readonly SQLiteAsyncConnection _database;
        #endregion

        /// <summary>
        /// Opens (or creates) the database file and its notification table.
        /// </summary>
        public DataBaseHandler(string dbPath)
        {
            _database = new SQLiteAsyncConnection(dbPath);
            _database.CreateTableAsync<NotificationModel_V2>().Wait();
        }

        #region Properties
        /// <summary>
        /// The open connection, for the table migration (DBMigrationHandler).
        /// </summary>
        public SQLiteAsyncConnection Connection
        {
            get { return _database; }
        }
        #endregion

        #region Notifications
        public Task<int> DeleteAllNotificationAsync()
        {
            return _database.DeleteAllAsync<NotificationModel_V2>();
        }

        /// <summary>
        /// Detaches the notifications of a user from that user: their UserId becomes null (read
        /// back as 0).
        /// </summary>
        public async Task UpdateUserIdNullAsync(string lastLoginUserId)
        {
            if (int.TryParse(lastLoginUserId, out var userId))
            {
                await _database.ExecuteAsync("UPDATE NotificationModel_V2 SET UserId = NULL WHERE UserId = ?", userId);
            }
        }

        public Task<int> UpdateNotificationReadStatusForAllAsync()
        {
            return _database.ExecuteAsync("UPDATE NotificationModel_V2 SET IsRead = ?", true);
        }

        /// <summary>
        /// The user's latest notification about a survey (one with a SurveyType); null when there
        /// is none.
        /// </summary>
        public Task<NotificationModel_V2> GetNotificationForRecentSurvey(int userId)
        {
            return _database.Table<NotificationModel_V2>()
                .Where(notification => notification.UserId == userId && notification.SurveyType != null && notification.SurveyType != "")
                .OrderByDescending(notification => notification.SendDateTime)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Keeps the notifications the server sent: new rows are added, known ones (same
        /// EmailLogId) replaced by the server's copy.
        /// </summary>
        public async Task SaveNotificationsAsync(List<NotificationModel_V2> notifications)
        {
            foreach (var notification in notifications)
            {
                await _database.InsertOrReplaceAsync(notification);
            }
        }

        /// <summary>
        /// One page of the user's notifications, newest first: limit rows after the first offset.
        /// </summary>
        public Task<List<NotificationModel_V2>> GetNotificationsAsync(int userId, int offset, int limit)
        {
            return _database.Table<NotificationModel_V2>()
                .Where(notification => notification.UserId == userId)
                .OrderByDescending(notification => notification.SendDateTime)
                .Skip(offset)
                .Take(limit)
                .ToListAsync();
        }

        /// <summary>
        /// The notification with this id; null when the device does not hold it.
        /// </summary>
        public Task<NotificationModel_V2> GetNotificationAsync(int emailLogId)
        {
            return _database.Table<NotificationModel_V2>()
                .Where(notification => notification.EmailLogId == emailLogId)
                .FirstOrDefaultAsync();
        }

        public Task<int> GetUnreadNotificationCountAsync(int userId)
        {
            return _database.Table<NotificationModel_V2>()
                .Where(notification => notification.UserId == userId && !notification.IsRead)
                .CountAsync();
        }

        public Task<int> UpdateNotificationReadStatusAsync(int emailLogId)
        {
            return _database.ExecuteAsync("UPDATE NotificationModel_V2 SET IsRead = ? WHERE EmailLogId = ?", true, emailLogId);
        }

        public Task<int> DeleteNotificationAsync(int emailLogId)
        {
            return _database.DeleteAsync<NotificationModel_V2>(emailLogId);
        }
        #endregion
    }
}
