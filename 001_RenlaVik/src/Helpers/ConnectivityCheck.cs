using System;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Resx;
using RenlaVik.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.Helpers
{
    /// <summary>
    /// Whether the device has a network, and the alert shown when it has none. Callers check the
    /// server first (APIConnector.IsServerReachable), which shows the maintenance page itself.
    /// </summary>
    public static class ConnectivityCheck
    {
        /// <summary>
        /// True when a network interface other than loopback is up; a server on this device
        /// (localhost) needs none.
        /// </summary>
        public static bool DoIHaveInternet()
        {
            try
            {
                if (IsLoopbackHost(APISettings.BASE_URL))
                {
                    return true;
                }
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Tells the user the internet connection is offline. Nothing is shown when the server was
        /// not reachable (the maintenance page is already on its way) or when the device is online.
        /// </summary>
        public static void DisplayNoConnectivityAlert(bool isServerReachable)
        {
            if (!isServerReachable || DoIHaveInternet())
            {
                return;
            }

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var page = Application.Current?.MainPage;
                    if (page != null)
                    {
                        await page.DisplayAlert(AppResources.Alert, AppResources.Your_internet_connection_offline, "OK");
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            });
        }

        private static bool IsLoopbackHost(string host)
        {
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return IPAddress.TryParse(host, out var address) && IPAddress.IsLoopback(address);
        }
    }
}
