/*
 * Event arguments carrying a notification's title, message and notify time, usable with
 * EventHandler<LocalNotification>.
 */
using System;

namespace RenlaVik.Models
{
    public class LocalNotification : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime NotifyTime { get; set; }
    }
}
