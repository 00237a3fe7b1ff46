using System;

namespace RenlaVik.Models.Generic
{
    /// <summary>
    /// Maintenance state sent by the maintenance service. Start and end times are Pacific time;
    /// the messages carry {[MAINTENANCE_START_DATETIME]} and {[MAINTENANCE_END_DATETIME]}
    /// placeholders. ShouldShowBanner and MaintainanceWarningString (from BannerDisplayModel) are
    /// filled in by the app.
    /// </summary>
    public class MaintenanceDetailsModel : BannerDisplayModel
    {
        public bool MobAppMaintenanceModeOn { get; set; }
        public bool MobAppShow24hrBanner { get; set; }
        public DateTime MaintenanceStartDateTime { get; set; }
        public DateTime MaintenanceEndDateTime { get; set; }
        public string Message { get; set; }
        public string MessageEs { get; set; }
        public string MessageFr { get; set; }
        public string MaintenanceAssistanceMessage_EN { get; set; }
        public string MaintenanceAssistanceMessage_ES { get; set; }
        public string MaintenanceAssistanceMessage_FR { get; set; }
        /// <summary>
        /// Timeout of API calls in seconds.
        /// </summary>
        public int MobAppAPITimeOutSeconds { get; set; }
        public string ServerStatusURL { get; set; }
    }
}
