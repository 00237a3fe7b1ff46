/*
 * Notification item that serves as a JSON target, an SQLite row and a bindable object. The JSON
 * names emailLogId, subject, body and sendDateTime map onto EmailId, Title, Message and Time.
 * EmailId is the table's primary key, so rows with the same emailLogId share one key. The two
 * [Ignore] properties are kept out of the table.
 */
using SQLite;
using System;

using RenlaVik.Helpers;

namespace RenlaVik.Models
{
    public class NotificationModel : ObservableObject
    {
        private bool _isDeleteChecked;

        [PrimaryKey, Newtonsoft.Json.JsonProperty(PropertyName = "emailLogId")]
        public string EmailId { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "subject")]
        public string Title { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "body")]
        public string Message { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "sendDateTime")]
        public string Time { get; set; }

        public string UserId { get; set; }

        public DateTime SendDateTime { get; set; }

        public bool IsRead { get; set; }

        public bool SurveyResponseValue { get; set; }

        public string SurveyResponse { get; set; }

        public string SurveyType { get; set; }

        /// <summary>
        /// The setter calls NotifyPropertyChanged so a bound checkbox updates. IsShowWallet below
        /// has no such call, so changing it after binding raises no change notification.
        /// </summary>
        [Ignore]
        public bool IsDeleteChecked
        {
            get
            {
                return _isDeleteChecked;
            }
            set
            {
                _isDeleteChecked = value;
                NotifyPropertyChanged("IsDeleteChecked");
            }
        }

        [Ignore]
        public bool IsShowWallet { get; set; } = false;
    }
}
