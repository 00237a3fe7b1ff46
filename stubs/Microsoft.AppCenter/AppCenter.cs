// Stand-in for Microsoft.AppCenter (AppCenter, Crashes, Analytics), a telemetry service: a plain
// stand-in that writes to the console instead of sending reports.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Names the services started; the app secret is not used.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine("AppCenter: started " + string.Join(", ", services.Select(service => service.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>
        /// Writes the error, and its properties if any, to standard error.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var extra = properties == null ? string.Empty : " " + string.Join(", ", properties.Select(pair => pair.Key + "=" + pair.Value));
            Console.Error.WriteLine("Crashes: " + exception + extra);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Named only as a service to start; the app tracks no events.
    /// </summary>
    public static class Analytics
    {
    }
}
