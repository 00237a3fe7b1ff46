namespace RenlaVik.Models
{
    /// <summary>
    /// Registers the device's push token for the user; OSType names the push service's platform.
    /// </summary>
    public class AddDeviceParams
    {
        public string UserId { get; set; }
        public string PushNotificationToken { get; set; }
        public string OSType { get; set; }
    }
}
