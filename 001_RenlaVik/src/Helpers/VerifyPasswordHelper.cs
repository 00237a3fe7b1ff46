/*
 * Re-checks the signed-in user's credentials against the server and, on success, refreshes the
 * stored session. InvokeVerifyPassword requires the server to be reachable and the device to be
 * online. It then sends the supplied or stored password, with the user's AD and SSO flags, through
 * APIConnector. A reply that passes the lock, role and token checks is copied into
 * AdminSettings.User and saved through PreferencesHelper. Every other outcome, including a thrown
 * exception, returns a StatusModel with Completed false and a localized message, so callers read
 * the status instead of catching.
 */
using System;
using System.Threading.Tasks;
using RenlaVik.Resx;
using RenlaVik.Settings;
using RenlaVik.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.Helpers
{
    public class VerifyPasswordHelper
    {
        public VerifyPasswordHelper()
        {

        }

        /// <summary>
        /// isFromRefreshTokenValidation true skips the saved-notification handling; a non-empty
        /// newPassword takes precedence over the stored AuthenticationData.
        /// </summary>
        public static async Task<StatusModel> InvokeVerifyPassword(bool isFromRefreshTokenValidation, string newPassword = null)
        {
            bool serverReachableStatus = true;
            StatusModel statusModel = new StatusModel();
            try
            {
                // The server reachability check is awaited first, and both it and the device
                // connectivity check must pass, or the offline message is returned.
                var isServerReachable = await new APIConnector().IsServerReachable();
                if (serverReachableStatus && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    if(AdminSettings.User != null && !string.IsNullOrEmpty(AdminSettings.User.UserName))
                    {
                        // The request goes ahead with a stored credential, a new password, or an
                        // SSO user; in the SSO case the password sent may be null or empty.
                        if (!string.IsNullOrEmpty(PreferencesHelper.AuthenticationData) || !string.IsNullOrEmpty(newPassword) || AdminSettings.User.SSOFlag)
                        {
                            // For example, newPassword "abc" sends "abc", while null or "" falls
                            // back to PreferencesHelper.AuthenticationData.
                            string password = string.IsNullOrEmpty(newPassword) ? PreferencesHelper.AuthenticationData : newPassword;
                            var userModel = await new APIConnector().VerifyPassword(AdminSettings.User.UserName, password,
                                                                                        AdminSettings.User.ADUser, AdminSettings.User.SSOFlag);
                            // A null reply or one without a UserId is reported as an invalid
                            // username or password.
                            if (userModel != null && !string.IsNullOrEmpty(userModel.UserId))
                            {
                                if (!userModel.AccountLocked)
                                {
                                    // The role match ignores case under the current culture, so
                                    // "employee" passes; a null role gets the employee-account
                                    // message.
                                    if (userModel.RoleName != null && userModel.RoleName.Equals("Employee", System.StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        if (!string.IsNullOrEmpty(userModel.Token))
                                        {
                                            // Chained assignments keep AdminSettings.User and the
                                            // matching top-level AdminSettings values in step;
                                            // Token and RT are stored only on User.
                                            AdminSettings.User.UserId = AdminSettings.UserId = userModel.UserId;
                                            AdminSettings.User.RoleName = AdminSettings.RoleName = userModel.RoleName;
                                            AdminSettings.User.UserSession = AdminSettings.UserSession = userModel.UserSession;
                                            AdminSettings.User.Token = userModel.Token;
                                            AdminSettings.User.RT = userModel.RT;
                                            if (!isFromRefreshTokenValidation)
                                            {
                                                // Saved notifications are handled only for
                                                // interactive verification, and are awaited before
                                                // the user details are saved.
                                                await LoginSessionHandler.HandleSavedNotificationsFor(userModel.UserId);
                                            }


                                            PreferencesHelper preferencesService = new PreferencesHelper();
                                            // Saving after the AdminSettings.User updates means
                                            // the persisted details carry the new UserId, session,
                                            // Token and RT.
                                            preferencesService.SetUserDetails(AdminSettings.User);

                                            if (PreferencesHelper.IsAddDevicePendingForVersionUpdate)
                                            {
                                                // This call is not awaited, so the status is
                                                // returned without waiting for device registration
                                                // to finish.
                                                PushNotificationHandler.AddDeviceApiAsync();
                                            }

                                            statusModel.Completed = true;
                                        }
                                        else
                                        {
                                            statusModel.Completed = false;
                                            statusModel.ErrorMessage = AppResources.Login_failed;
                                        }
                                    }
                                    else
                                    {
                                        statusModel.Completed = false;
                                        statusModel.ErrorMessage = AppResources.signin_with_an_employee_account;
                                    }
                                }
                                else
                                {
                                    statusModel.Completed = false;
                                    statusModel.ErrorMessage = AppResources.Your_Account_Is_Locked;
                                }
                            }
                            else
                            {
                                statusModel.Completed = false;
                                statusModel.ErrorMessage = AppResources.Invalid_Username_Password;
                            }
                        }
                        else
                        {
                            statusModel.Completed = false;
                            statusModel.ErrorMessage = AppResources.Login_failed;
                        }
                    }
                    else
                    {
                        statusModel.Completed = false;
                        statusModel.ErrorMessage = AppResources.Login_failed;
                    }               
                }
                else
                {
                    statusModel.Completed = false;
                    statusModel.ErrorMessage = AppResources.Your_internet_connection_offline;
                }
            }
            catch (Exception ex)
            {
                // The exception is reported to App Center and not rethrown; the caller gets a
                // retry message instead.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                statusModel.Completed = false;
                statusModel.ErrorMessage = AppResources.Unable_to_verify_password_Please_try_again;
            }

            return statusModel;
        }
    }
}
