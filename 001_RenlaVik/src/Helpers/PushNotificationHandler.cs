using System;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Models;
using RenlaVik.Services;
using RenlaVik.Settings;
using Xamarin.Essentials;

namespace RenlaVik.Helpers
{
    /// <summary>
    /// Keeps the server's push registration of this device (its token) in step with the signed-in
    /// user.
    /// </summary>
    public static class PushNotificationHandler
    {
        /// <summary>
        /// Registers the stored device token for the signed-in user. On success nothing is left
        /// pending: neither a new token nor a registration after an app or OS update.
        /// </summary>
        public static async Task AddDeviceApiAsync()
        {
            try
            {
                if (AdminSettings.User == null || string.IsNullOrEmpty(AdminSettings.User.UserId) || string.IsNullOrEmpty(PreferencesHelper.DeviceToken))
                {
                    return;
                }

                var apiParams = new AddDeviceParams
                {
                    UserId = AdminSettings.User.UserId,
                    PushNotificationToken = PreferencesHelper.DeviceToken,
                    OSType = DeviceInfo.Platform.ToString()
                };
                if (await new APIConnector().AddDevice(apiParams))
                {
                    PreferencesHelper.IsNewDeviceTokenFound = false;
                    PreferencesHelper.IsAddDevicePendingForVersionUpdate = false;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Called when the push service gives the device a new token: for a signed-in user the
        /// previous token's registration is deleted and the new one added. Without a user the
        /// next sign-in does it (LoginSessionHandler.HandleSavedNotificationsFor).
        /// </summary>
        public static async Task UpdatePushTokenForUser()
        {
            try
            {
                if (AdminSettings.User != null && !string.IsNullOrEmpty(AdminSettings.User.UserId) && !string.IsNullOrEmpty(AdminSettings.User.Token))
                {
                    await LoginSessionHandler.HandleSavedNotificationsFor(null);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
