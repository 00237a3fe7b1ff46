namespace RenlaVik.Models
{
    /// <summary>
    /// Reply to marking a notification read, with the user's count of unread notifications left
    /// for the badge.
    /// </summary>
    public class NotificationReadStatusModel
    {
        public int EmailLogId { get; set; }
        public bool IsRead { get; set; }
        public int UnreadCount { get; set; }
    }
}
