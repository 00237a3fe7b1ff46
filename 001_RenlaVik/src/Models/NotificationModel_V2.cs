/*
 * Stores a notification as a SQLite row keyed by EmailLogId, with two UI-only flags left out of
 * the table. CopyOldValue fills it from an older NotificationModel. Only IsDeleteChecked raises a
 * change notification.
 */
using System;
using SQLite;
using RenlaVik.Helpers;
using RenlaVik.Settings;
using Newtonsoft.Json;

namespace RenlaVik.Models
{
    public class NotificationModel_V2 : ObservableObject
    {
        [PrimaryKey]
        public int EmailLogId { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime SendDateTime { get; set; }
        public int UserId { get; set; }
        public bool IsRead { get; set; }
        public bool SurveyResponseValue { get; set; }
        public string SurveyResponse { get; set; }
        public string SurveyType { get; set; }

        private bool _isDeleteChecked;
        /// <summary>
        /// Ignore keeps this flag out of the SQLite table, so a loaded row starts with it false.
        /// </summary>
        [Ignore]
        public bool IsDeleteChecked
        {
            get { return _isDeleteChecked; }
            set
            {
                _isDeleteChecked = value;
                NotifyPropertyChanged(nameof(IsDeleteChecked));
            }
        }

        [Ignore]
        public bool IsShowWallet { get; set; }

        /// <summary>
        /// EmailId and UserId must be integer text, because int.Parse throws on null or non-numeric
        /// input, and Time must parse under the invariant culture; a throw leaves the earlier
        /// fields already overwritten.
        /// </summary>
        public void CopyOldValue(NotificationModel oldNotification)
        {
            this.EmailLogId = int.Parse(oldNotification.EmailId);
            this.Subject = oldNotification.Title;
            this.Body = oldNotification.Message;

            this.SendDateTime = DateTime.Parse(oldNotification.Time, System.Globalization.CultureInfo.InvariantCulture);

            this.UserId = int.Parse(oldNotification.UserId);
            this.IsRead = oldNotification.IsRead;
            this.SurveyResponseValue = oldNotification.SurveyResponseValue;
            this.SurveyResponse = oldNotification.SurveyResponse;
            this.SurveyType = oldNotification.SurveyType;
            this.IsDeleteChecked = oldNotification.IsDeleteChecked;
            this.IsShowWallet = oldNotification.IsShowWallet;
        }
    }
}
