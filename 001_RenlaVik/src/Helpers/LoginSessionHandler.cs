/*
 * Keeps per-device login state in PreferencesHelper consistent across sessions, user switches and
 * app updates. IsUserSessionValid checks a timed session window. UpdateAppDataForNewVersion
 * records the running version, build and OS version, and flags a pending device registration when
 * any of them changed. HandleSavedNotificationsFor clears local notifications and unregisters the
 * previous push token when a different user signs in. IsVersionBeforeSecurityChange reads the same
 * stored version that UpdateAppDataForNewVersion overwrites, so its answer depends on which of
 * them runs first.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;
using RenlaVik.DataBase;
using RenlaVik.Models;
using RenlaVik.Services;
using RenlaVik.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace RenlaVik.Helpers
{
    public class LoginSessionHandler
    {
        /// <summary>
        /// The session stays valid until UserSession minutes after the stored start time, and that
        /// end moment still counts: a 10:00 start with 15 minutes is valid at 10:15 and invalid at
        /// 10:16. The stored start must parse as a date, because DateTime.Parse throws here and
        /// nothing catches it.
        /// </summary>
        public static bool IsUserSessionValid()
        {
            DateTime sessionTimedOutTime = DateTime.Parse(PreferencesHelper.SessionTimeOutStartDateTime);
            DateTime sessionTimedOutDateTime = sessionTimedOutTime.AddMinutes(PreferencesHelper.UserSession);

            if (DateTime.Now > sessionTimedOutDateTime)
            {
                return false;
            }
            return true;
        }

        public static bool IsVersionBeforeSecurityChange()
        {
            try
            {
                // When no version or build has been recorded yet, as on a first run, the app
                // counts as being before the change.
                if(string.IsNullOrEmpty(PreferencesHelper.PreviousApplicationVersion) || string.IsNullOrEmpty(PreferencesHelper.PreviousApplicationBuildNumber))
                {
                    return true;
                }
                
                var lastVersion = Convert.ToDouble(PreferencesHelper.PreviousApplicationVersion);
                var lastBuildNo = Convert.ToDouble(PreferencesHelper.PreviousApplicationBuildNumber);
                // Both limits must hold: version 2.1 with build 38 returns true, while 2.3 with
                // build 12 returns false because the version is above 2.2.
                if (lastVersion <= 2.2 && lastBuildNo <= 40)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return false;
        }

        public static async Task HandleSavedNotificationsFor(string newUserId)
        {
            bool fromScreen = true;
            if (!String.IsNullOrEmpty(newUserId))
            {
                var oldUserId = PreferencesHelper.PreviousLogedInUserId;
                // The stored id is still the previous user's here, because it is overwritten only
                // after this block, so the old user's token can still be unregistered.
                if (oldUserId != newUserId)
                {
                    await App.Database.DeleteAllNotificationAsync();

                    if (!String.IsNullOrEmpty(oldUserId))
                    {
                        // The server delete is skipped when no token was saved or when the stored
                        // version predates the change. A failed call, or no connectivity, leaves
                        // PreviousDeviceToken in place.
                        if (!String.IsNullOrEmpty(PreferencesHelper.PreviousDeviceToken) && !IsVersionBeforeSecurityChange())
                        {
                            var _apiparams = new DeleteDeviceParams();
                            _apiparams.UserId = oldUserId;
                            _apiparams.PushNotificationToken = PreferencesHelper.PreviousDeviceToken;

                            var apiConnector = new APIConnector();
                            var isServerReachable = await apiConnector.IsServerReachable();
                            if (fromScreen && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                            {
                                var isSucess = await apiConnector.DeleteDevice(_apiparams);
                                if (isSucess) { PreferencesHelper.PreviousDeviceToken = null; }
                            }
                            else
                            {
                                ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                            }
                        }
                    }
                }
                else
                {
                    // When the same user signs in again, the saved token is dropped only locally,
                    // which also stops the IsNewDeviceTokenFound block below from sending a
                    // delete.
                    PreferencesHelper.PreviousDeviceToken = null;
                }
                PreferencesHelper.PreviousLogedInUserId = newUserId;
            }

            if (PreferencesHelper.IsNewDeviceTokenFound)
            {
                if (!string.IsNullOrEmpty(PreferencesHelper.PreviousDeviceToken))
                {
                    var apiConnector = new APIConnector();
                    var isServerReachable = await apiConnector.IsServerReachable();
                    if (fromScreen && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                    {
                        var _apiparams = new DeleteDeviceParams();
                        // Unlike the delete above, this one is sent for the current
                        // AdminSettings.User, which must already be set.
                        _apiparams.UserId = AdminSettings.User.UserId;
                        _apiparams.PushNotificationToken = PreferencesHelper.PreviousDeviceToken;
                        var isSucess = await apiConnector.DeleteDevice(_apiparams);

                        if (isSucess)
                        {
                            PreferencesHelper.PreviousDeviceToken = null;
                        }
                    }
                    else
                    {
                        ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                    }
                }
                // Called without await, whether or not the delete above succeeded.
                PushNotificationHandler.AddDeviceApiAsync();
            }
        }

        public static async Task UpdateAppDataForNewVersion()
        {
            try
            {
                var currentVersion = VersionTracking.CurrentVersion;
                var currentBuildNumber = VersionTracking.CurrentBuild;

                string lastLoginUserId = PreferencesHelper.PreviousLogedInUserId;
                Console.WriteLine("App version : " + currentVersion + " " + currentBuildNumber);
                // Any change of version or build, including a first run with nothing stored,
                // resets local data and stores the new values, so the next start sees no change.
                // The OS check below runs independently, and either check can set
                // IsAddDevicePendingForVersionUpdate.
                if (currentVersion != PreferencesHelper.PreviousApplicationVersion 
                    || currentBuildNumber != PreferencesHelper.PreviousApplicationBuildNumber)
                {
                    if (lastLoginUserId != null)
                    {
                        await App.Database.UpdateUserIdNullAsync(lastLoginUserId);
                    }
                    await App.Database.UpdateNotificationReadStatusForAllAsync();
                    PreferencesHelper.PreviousApplicationVersion = currentVersion;
                    PreferencesHelper.PreviousApplicationBuildNumber = currentBuildNumber;
                    PreferencesHelper.IsAddDevicePendingForVersionUpdate = true;
                }

                var currentOSVersion = DeviceInfo.VersionString;
                if (String.IsNullOrEmpty(PreferencesHelper.PreviousOSVersion) 
                    || !currentOSVersion.Equals(PreferencesHelper.PreviousOSVersion))
                {
                    PreferencesHelper.PreviousOSVersion = currentOSVersion;
                    PreferencesHelper.IsAddDevicePendingForVersionUpdate = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }            
        }

        /// <summary>
        /// Queues the alert on the UI thread and returns without waiting for the user to dismiss
        /// it.
        /// </summary>
        static void AlertOnMainThread(string title, string message)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await App.Current.MainPage.DisplayAlert(title, message, "OK");
            });
        }
    }
}
