// Stand-in for Xamarin.Essentials DeviceDisplay: the screen is a device; the flag is only kept.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }
}
