/*
 * Sends the app's account, consent, profile, testing, medical-history and ordering requests to the
 * server and maps the replies into models, booleans, strings or byte arrays. Each request method
 * builds an APIRequest with BuildAPIPOSTRequest or BuildAPIGetRequest, serializes its parameters,
 * and runs it on a new APIHandler using AuthTokenType.ObraVoBasic or AuthTokenType.ObraVoBearer.
 * On a 401 Unauthorized reply, many methods ask GetRefreshToken to replace the tokens in
 * AdminSettings.User and then resend the same request once. AdminSettings and PreferencesHelper
 * hold the shared state: the signed-in user, its tokens, the key UtilityHelper encrypts fields
 * with, and the last server success time. Failures are logged, reported to AppCenter Crashes and
 * returned as null or false.
 */
using System;
using RestSharp;

using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Net;
using Plugin.Connectivity;

using Xamarin.Essentials;

using Xamarin.Forms;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.MedicalHistory;
using RenlaVik.Models.Sonde;
using RenlaVik.Settings;
using Newtonsoft.Json;
using System.Linq;
using System.Text.RegularExpressions;

using RenlaVik.Models.WorkMatters;

namespace RenlaVik.Services
{
    /// <summary>
    /// The only instance field is the serializer settings. The user, the tokens and the secret key
    /// are read from the static AdminSettings, so every instance works on the same signed-in user,
    /// and each method creates its own APIHandler for the call.
    /// </summary>
    public class APIConnector
    {
        /// <summary>
        /// These settings are passed only to the typed DeserializeObject&lt;T&gt; calls below and
        /// never to SerializeObject. NullValueHandling.Ignore leaves a model property at its
        /// default when the reply holds null for it. MissingMemberHandling.Ignore lets replies
        /// carry properties the models lack without throwing.
        /// </summary>
        readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };
        
        /// <summary>
        /// This is the number of reachability probes IsServerReachable makes before it gives up.
        /// With two tries and a 5000 ms timeout per probe, an unreachable server can hold the check
        /// for up to about ten seconds.
        /// </summary>
        private const int RETRY_COUNT = 2;
        /// <summary>
        /// The pass and document download methods assign this to APIRequest.Timeout. Those calls
        /// then wait longer than the timeout the request would otherwise carry.
        /// </summary>
        private const int DOWNLOAD_TIME_OUT = 30000;

        /// <summary>
        /// The base URL and the path are joined by plain string concatenation with no separator
        /// added, so the slash between them must come from the settings values. The body is not set
        /// here; callers hand it to the handler separately.
        /// </summary>
        private APIRequest BuildAPIPOSTRequest(string path)
        {
            APIRequest apirequest = new APIRequest
            {
                EndPoint = APISettings.API_BASE_URL + path,
                Method = Method.POST,
                ContentType = "application/json"
            };
            return apirequest;
        }

        /// <summary>
        /// Uses the same concatenation as the POST builder. GetUserProfileStatesAsync and
        /// GetUserConsentDetailsAsync append their inputs to EndPoint as a query string after this
        /// returns, and most other GET callers pass a null body.
        /// </summary>
        private APIRequest BuildAPIGetRequest(string path)
        {
            APIRequest apirequest = new APIRequest
            {
                EndPoint = APISettings.API_BASE_URL + path,
                Method = Method.GET,
                ContentType = "application/json"
            };
            return apirequest;
        }

        /// <summary>
        /// Strips JSON string quoting from a raw response body. Regex.Unescape first turns escaped
        /// sequences such as \" and \n into real characters. The loop then trims double quotes from
        /// both ends until neither end has one. For example, "\"success\"" becomes
        /// "success". If a quote sits inside the text rather than at an end, Trim cannot remove it,
        /// so it is left in place.
        /// </summary>
        string DeserializeAPIResponseString(string response, bool singleTrim = false)
        {
            // Regex.Unescape throws ArgumentNullException for a null response and
            // ArgumentException for an unrecognised escape sequence. Both reach the calling
            // method's catch block, which then returns false or null.
            string responseVal = Regex.Unescape(response);
            while (responseVal.StartsWith("\"") || responseVal.EndsWith("\""))
            {
                // Trim('"') drops every consecutive quote character at both ends in one call. For
                // example, ""ok"" becomes ok.
                responseVal = responseVal.Trim('"');

                if (singleTrim == true)
                {
                    return responseVal;
                }
            }

            return responseVal;
        }

        /// <summary>
        /// Decides whether the API host answers, and remembers a success for five seconds in
        /// AdminSettings.LastServerSuccessTime. When every probe fails, it asks App to show the
        /// maintenance screen and returns false. An exception inside the check returns true
        /// instead, so the check failing does not by itself trigger the maintenance screen.
        /// </summary>
        public async Task<bool> IsServerReachable()
        {
            try
            {
                DebugLogHelper.Log(nameof(APIConnector), nameof(IsServerReachable), "START");

                var isReachable = false;
                // Skips the network probe when the server answered within the last five seconds.
                // Example: a success stored at second 2 and a check at second 5 gives 2 + 5 = 7 >
                // 5, so the result is true with no probe. A check at second 8 gives 7 < 8, so the
                // probe runs.
                if (AdminSettings.LastServerSuccessTime.AddSeconds(5) > DateTime.Now)
                {
                    isReachable = true;
                }
                else
                {
                    var connectivity = CrossConnectivity.Current;
                    for (var i = 0; i < RETRY_COUNT; i++)
                    {
                        // Probes APISettings.BASE_URL on port 443 with a 5000 ms timeout; this is
                        // a different setting from the API_BASE_URL the request builders use. The
                        // loop runs at most RETRY_COUNT times and leaves on the first success.
                        isReachable = await connectivity.IsRemoteReachable(APISettings.BASE_URL, 443, 5000);
                        if (!isReachable)
                        {
                            // A failed probe only logs here; the loop then tries again until
                            // RETRY_COUNT is used up.
                            DebugLogHelper.Log(nameof(APIConnector), nameof(IsServerReachable), "Not Reachable");
                        }
                        else
                        {
                            // Stamping the time here is what lets checks within the next five
                            // seconds take the cached branch above.
                            AdminSettings.LastServerSuccessTime = DateTime.Now;
                            break;
                        }
                    }
                }

                //Navigate to maintenance/server not available page
                if (!isReachable)
                {
                    // Runs only after failed probes, never for a cached success or an exception.
                    // App.ServerErrorShowMaintenance gets true and null, and the method still
                    // returns false afterwards.
                    DebugLogHelper.Log(nameof(APIConnector), nameof(IsServerReachable), "Not Reachable - Display Offline");
                    ((App)Application.Current).ServerErrorShowMaintenance(true, null);
                }

                // Returns true either for a recent cached success or for a probe that answered in
                // this call.
                return isReachable;
            }
            catch (Exception ex)
            {
                DebugLogHelper.Log(nameof(APIConnector), nameof(IsServerReachable), "Error :" + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                // An exception in the check reports the server as reachable. No maintenance screen
                // is shown; the error is only logged and sent to Crashes.
                return true;
            }
            finally
            {
                // Runs on every exit path, including the returns inside try and catch, so
                // CrossConnectivity is disposed after each check.
                CrossConnectivity.Dispose();
            }
        }

        /// <summary>
        /// Fetches the account record for a user name using AuthTokenType.ObraVoBasic. The name
        /// travels encrypted with AdminSettings.SecretKey. The UserName and SiteKey in the reply
        /// are decrypted with the same key before the model is returned.
        /// </summary>
        public async Task<UserModel> LoginDetails(string username)
        {
            try
            {
                var apirequest = BuildAPIPOSTRequest(APISettings.LoginDetailsV2);
                // The user name is encrypted before serialization, so the body never holds the
                // plain name.
                var requestJson = JsonConvert.SerializeObject(new VerifyUserNameParams { UserName = UtilityHelper.EncryptString(AdminSettings.SecretKey, username) });
                var apiHandler = new  APIHandler();

                // The final argument is true here, in VerifyPassword and in
                // GetAppVersionAndUpdateStatusAsync; every other ExecuteAPIRequest call in this
                // class passes false.
                var result = await apiHandler.ExecuteAPIRequest(apirequest, requestJson, AuthTokenType.ObraVoBasic, true);
                if (result.Successful)
                {
                    var response = JsonConvert.DeserializeObject<UserModel>(result.Response,_jsonSerializerSettings);
                    // The reply passes through UtilityHelper.UserDataRemovingBlankSpace before its
                    // fields are read. The method goes on with whatever instance that helper
                    // returns.
                    response = UtilityHelper.UserDataRemovingBlankSpace(response);
                    //--decrypting username---
                    var decryptUserName = UtilityHelper.DecryptString(AdminSettings.SecretKey, response.UserName);
                    // A null from DecryptString leaves the received value in place instead of
                    // clearing the field. SiteKey below follows the same rule.
                    if (decryptUserName != null)
                        response.UserName = decryptUserName;

                    //--decrypting sitekey---
                    var decryptSiteKey = UtilityHelper.DecryptString(AdminSettings.SecretKey, response.SiteKey);
                    if (decryptSiteKey != null)
                        response.SiteKey = decryptSiteKey;
                    // Returns the model with both fields decrypted where possible.
                    return response;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("LoginDetails error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            // Reached when the result is not Successful or an exception was caught. A caller sees
            // null in both cases and cannot tell them apart.
            return null;
        }

        /// <summary>
        /// Checks a password or single sign-on login and returns the user model; the body also
        /// carries device details. The password is encrypted with AdminSettings.SecretKey when
        /// present, and the call uses AuthTokenType.ObraVoBasic. Unlike LoginDetails, the user name
        /// is sent as given and nothing in the reply is decrypted.
        /// </summary>
        public async Task<UserModel> VerifyPassword(string username, string password, bool aduser, bool ssoFlag)
        {
            try
            {
                var apirequest = BuildAPIPOSTRequest(APISettings.VerifyPasswordV2);

                // A null or empty password is left as is and not encrypted. In the SSO branch
                // below it is not placed in the body at all.
                if (!string.IsNullOrEmpty(password))
                {
                    password = UtilityHelper.EncryptString(AdminSettings.SecretKey, password);
                }

                string ssoKey = null;
                string passwordParam = null;

                // With ssoFlag set, the body carries APISettings.SSOKey and a null Password.
                // Without it, the body carries the encrypted password and a null SSOKey.
                if (ssoFlag)
                {
                    ssoKey = APISettings.SSOKey;
                }
                else
                {
                    passwordParam = password;
                }

                string platform = null;
                string appversion = null;
                string devicemodel = null;
                string uniqueDeviceId = null;

                // When DeviceInfo.Platform is Unknown, the four device fields get the fixed text
                // "Unit Testing". In that case VersionTracking, DeviceInfo.Model and
                // UtilityHelper.UniqueDeviceID are not read.
                if(Xamarin.Essentials.DeviceInfo.Platform != Xamarin.Essentials.DevicePlatform.Unknown)
                {
                    platform = Xamarin.Essentials.DeviceInfo.Platform.ToString();
                    appversion = VersionTracking.CurrentVersion;
                    devicemodel = Xamarin.Essentials.DeviceInfo.Model;
                    uniqueDeviceId = UtilityHelper.UniqueDeviceID();
                }
                else
                {
                    platform = "Unit Testing";
                    appversion = "Unit Testing";
                    devicemodel = "Unit Testing";
                    uniqueDeviceId = "Unit Testing";
                }

                // ClientPlatform is null and DeviceType is the literal "Mobile App" on every call.
                // OSType carries DevicePlatform.ToString(), such as Android or iOS, or the fixed
                // test text.
                var requestJson = JsonConvert.SerializeObject(new VerifyPasswordParams { UserName = username, Password = passwordParam, AdUser = aduser, SSOFlag = ssoFlag, SSOKey = ssoKey, ClientPlatform = null,  DeviceType = "Mobile App", OSType = platform, AppVersion = appversion, DeviceModel = devicemodel, UniqueDeviceId = uniqueDeviceId });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apirequest, requestJson, AuthTokenType.ObraVoBasic , true);
                if (result.Successful)
                {
                    var response = JsonConvert.DeserializeObject<UserModel>(result.Response, _jsonSerializerSettings);
                    response = UtilityHelper.UserDataRemovingBlankSpace(response);
                    // The cleaned model is returned as received, with no decryption step.
                    return response;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("VerifyPassword error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Loads the user model by name using AuthTokenType.ObraVoBearer. The name is sent
        /// unencrypted, unlike in LoginDetails. The reply is cleaned with
        /// UserDataRemovingBlankSpace but not decrypted.
        /// </summary>
        public async Task<UserModel> FetchUserInfoAsync(string userName)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.UserInfo);
                var parameters = new VerifyUserNameParams() { UserName = userName };
                var requestJson = JsonConvert.SerializeObject(parameters);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                // A 401 Unauthorized reply triggers GetRefreshToken, which tries to put new tokens
                // into AdminSettings.User and returns true on success. The identical request and
                // body are then sent once more on the same handler. A second 401 is not retried,
                // and when the refresh fails the first result is the one checked below.
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                // This check applies to whichever result is current: the first reply, or the retry
                // after a refresh.
                if (result.Successful)
                {
                    var response = JsonConvert.DeserializeObject<UserModel>(result.Response, _jsonSerializerSettings);
                    response = UtilityHelper.UserDataRemovingBlankSpace(response);
                    // Returns the model after the blank-space cleanup.
                    return response;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UserInfo error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Fetches the registration consent text for a user. It sends the name unencrypted, the
        /// fixed ConsentType 2, and the ToString() of UtilityHelper.DeviceLanguage() as
        /// PreferredLanguage. It uses AuthTokenType.ObraVoBasic, has no 401 retry, and returns null
        /// on failure.
        /// </summary>
        public async Task<RegistrationConsentModel> RegistrationConsentDetailsAsync(string username)
        {
            try
            {
                var apirequest = BuildAPIPOSTRequest(APISettings.ConsentDetailsBasicAuth);
                var requestJson = JsonConvert.SerializeObject(new ConsentDetailsParams { UserName = username, ConsentType = 2, PreferredLanguage = UtilityHelper.DeviceLanguage().ToString() });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apirequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<RegistrationConsentModel>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("RegistrationConsentDetails error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Records that a user signed a consent. It returns true only when the server's reply reads
        /// as true.
        /// </summary>
        public async Task<bool> SignConsentAsync(long consentId, long userID)
        {
            try
            {
                var apirequest = BuildAPIPOSTRequest(APISettings.SignConsentBearerToken);
                var parameters = new SignConsentParams { UserId = userID, ConsentId = consentId };
                var requestJson = JsonConvert.SerializeObject(parameters);

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apirequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apirequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    // The untyped DeserializeObject gives a Boolean for a JSON true and a string
                    // for a quoted "true". ToString() turns the first into "True", and the
                    // case-insensitive compare accepts both. A JSON null reply yields null; the
                    // ToString() call then throws into the catch, and the method returns false.
                    var serverMessage = JsonConvert.DeserializeObject(result.Response);
                    return serverMessage.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SignConsent error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Sends the ChangePasswordModel exactly as the caller filled it, using
        /// AuthTokenType.ObraVoBearer. No SecretKey encryption is applied here, unlike the login
        /// and reset calls. True means the unwrapped reply equals "success", ignoring case.
        /// </summary>
        public async Task<bool> ChangePasswordAsync(ChangePasswordModel changePasswordModel)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.ChangePassword);
                var requestJson = JsonConvert.SerializeObject(changePasswordModel);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    // Example: a body of "Success" in JSON quotes is trimmed to Success and
                    // matches ignoring case. Any other text, such as Failed, gives false.
                    var serverMessage = DeserializeAPIResponseString(result.Response);
                    return serverMessage.Equals("success", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ChangePasswordAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Asks the server to refresh the survey buttons for AdminSettings.UserId. That is the
        /// standalone setting, not the AdminSettings.User.UserId most other calls read. The request
        /// JSON is printed to the console before sending.
        /// </summary>
        public async Task<bool> UpdateSurveyButtonsAsync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.UpdateSurveyButtons);
                var parameters = new GetMenuItemsParams()
                {
                    UserId = AdminSettings.UserId
                };
                var requestJson = JsonConvert.SerializeObject(parameters);

                Console.WriteLine("UpdateSurveyButtonsAsync requestJson - " + requestJson);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    var response = DeserializeAPIResponseString(result.Response);
                    var status = response.Equals("success", StringComparison.InvariantCultureIgnoreCase);
                    // Both "success" and "no change" count as a positive result, so a call that
                    // had nothing to update still returns true.
                    if (!status)
                        status = response.Equals("no change", StringComparison.InvariantCultureIgnoreCase);

                    return status;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UpdateSurveyButtonsAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Loads the menu tiles for the signed-in user. AdminSettings.User must be set: when it is
        /// null, reading UserId throws and the catch returns null before any request is sent.
        /// </summary>
        public async Task<List<TileItem>> GetMenuItemsAsync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetMenuItems);

                var parameters = new GetMenuItemsParams()
                {
                    UserId = AdminSettings.User.UserId
                };
                var requestJson = JsonConvert.SerializeObject(parameters);

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    // A null list comes back only on failure; a successful empty reply gives an
                    // empty list.
                    return JsonConvert.DeserializeObject<List<TileItem>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetMenuItems error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Registers a device from the caller's AddDeviceParams using AuthTokenType.ObraVoBearer.
        /// It returns true only for a "success" reply.
        /// </summary>
        public async Task<bool> AddDevice(AddDeviceParams apiparams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.AddDevice);
                var requestJson = JsonConvert.SerializeObject(apiparams);

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }

                if (result.Successful)
                {
                    var serverMessage = DeserializeAPIResponseString(result.Response);
                    return serverMessage.Equals("success", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AddDevice error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Removes a device registration. Unlike the other bearer calls, the second attempt after a
        /// successful refresh is made only when AdminSettings.User.Token is non-empty.
        /// </summary>
        public async Task<bool> DeleteDevice(DeleteDeviceParams apiparams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.DeleteDevice);
                var requestJson = JsonConvert.SerializeObject(apiparams);

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    // After GetRefreshToken reports success, the token is checked again before the
                    // retry is sent.
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        if (AdminSettings.User.Token != null && AdminSettings.User.Token != string.Empty)
                        {
                            result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                        }
                        else
                        {
                            // Reached when GetRefreshToken returned true but left
                            // AdminSettings.User.Token null or empty. The current DeviceToken is
                            // kept as PreviousDeviceToken, as GetRefreshToken itself does on its
                            // logout path, and false is returned without a second attempt.
                            PreferencesHelper.PreviousDeviceToken = PreferencesHelper.DeviceToken;
                            return false;
                        }
                    }
                }

                if (result.Successful)
                {
                    var serverMessage = DeserializeAPIResponseString(result.Response);
                    return serverMessage.Equals("success", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("DeleteDevice error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Loads notifications for the filter in GetNotificationsParams. On success it returns the
        /// server's list, which may be empty; on any failure it returns null.
        /// </summary>
        public async Task<List<NotificationModel_V2>> GetNotificationsAsync(GetNotificationsParams apiparams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetNotifications);

                var requestJson = JsonConvert.SerializeObject(apiparams);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<NotificationModel_V2>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetNotifications error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Posts a read-status change and returns the server's NotificationReadStatusModel, or null
        /// when the call fails.
        /// </summary>
        public async Task<NotificationReadStatusModel> UpdateNotificationReadStatusAsync(ReadStatuUpdateParams readparams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.ReadStatusUpdate);

                var requestJson = JsonConvert.SerializeObject(readparams);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<NotificationReadStatusModel>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UpdateNotificationReadStatusAsync - Exception : " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Looks up a user by e-mail address using AuthTokenType.ObraVoBasic. The address is sent
        /// unencrypted, and the reply is cleaned with UserDataRemovingBlankSpace.
        /// </summary>
        public async Task<UserModel> VerifyEmail(string email)
        {
            try
            {
                var apirequest = BuildAPIPOSTRequest(APISettings.VerifyEmail);
                var requestJson = JsonConvert.SerializeObject(new VerifyEmailParams { Email = email });
                var apiHandler = new  APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apirequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    var response = JsonConvert.DeserializeObject<UserModel>(result.Response, _jsonSerializerSettings);
                    response = UtilityHelper.UserDataRemovingBlankSpace(response);
                    return response;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("VerifyEmail error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Asks the server to send a user their user name. The caller's UserNameOnlyParam is sent
        /// unchanged, and true means a "success" reply.
        /// </summary>
        public async Task<bool> SendUsername(UserNameOnlyParam apiparams)
        {
            try
            {
                var apirequest = BuildAPIPOSTRequest(APISettings.SendUsername);
                var requestJson = JsonConvert.SerializeObject(apiparams);
                var apiHandler = new  APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apirequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    var serverMessage = DeserializeAPIResponseString(result.Response);
                    return serverMessage.Equals("success", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SendUsername error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Fetches the security question stored for a user name. The name is sent unencrypted using
        /// AuthTokenType.ObraVoBasic, with no 401 retry.
        /// </summary>
        public async Task<QuestionAnswerModel> GetUserSecurityQuestion(string userName)
        {
            try
            {
                var apirequest = BuildAPIPOSTRequest(APISettings.GetUserSecurityQuestion);
                var requestJson = JsonConvert.SerializeObject(new GetQuestionAndAnswerParams { UserName = userName});
                var apiHandler = new  APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apirequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<QuestionAnswerModel>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetQuestionAndAnswer error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Resets a password after a security answer. Only the password is encrypted with
        /// AdminSettings.SecretKey; the user name, question id and answer are sent as given.
        /// </summary>
        public async Task<bool> ResetPasswordWithSecurityQuestion(string userName, string password, string questionId, string answer)
        {
            try
            {
                var apirequest = BuildAPIPOSTRequest(APISettings.ResetPasswordWithSecurityQuestionV2);

                if (!string.IsNullOrEmpty(password))
                {
                    password = UtilityHelper.EncryptString(AdminSettings.SecretKey, password);
                }
                
                var requestJson = JsonConvert.SerializeObject(new ResetPasswordParams { UserName = userName, Password = password, QuestionId = questionId, Answer= answer });
                var apiHandler = new  APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apirequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    var serverMessage = DeserializeAPIResponseString(result.Response);
                    return serverMessage.Equals("success", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ResetPassword error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Returns the server's reply as text. The untyped parse turns a quoted string into its
        /// content and a JSON boolean or number into its ToString() form, such as True. A JSON
        /// object becomes its indented JSON text. Null is returned when the call fails.
        /// </summary>
        public async Task<string> ConsentDataAuthorisation(string employer, int userid)
        {
            try
            {
                var apirequest = BuildAPIPOSTRequest(APISettings.ConsentDataAuthorisation);
                var requestJson = JsonConvert.SerializeObject(new ConsentDataAuthorisation { Employer = employer, UserId = userid });
                var apiHandler = new  APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apirequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    var serverMessage = JsonConvert.DeserializeObject(result.Response);
                    return serverMessage.ToString();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ConsentDataAuthorisation error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Submits a registration validation key together with the user name, SSO flag and
        /// legal-agreement value from RegisterUser. Only an unwrapped "success" reply counts as
        /// true.
        /// </summary>
        public async Task<bool> ValidateKey(RegisterUser registerUser, string validationKey)
        {
            try
            {
                var apirequest = BuildAPIPOSTRequest(APISettings.ValidateKey);
                var requestJson = JsonConvert.SerializeObject(new ValidateKey { UserName = registerUser.UserName, SSOFlag = registerUser.SSOFlag, ValidationKey = validationKey, Legal_agreement = registerUser.Legal_agreement });
                var apiHandler = new  APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apirequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    var status = DeserializeAPIResponseString(result.Response);
                    if (status.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ValidateKey error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Downloads the list of selectable security questions with a GET request, no body, and
        /// AuthTokenType.ObraVoBasic.
        /// </summary>
        public async Task<List<QuestionModel>> GetSecurityQuestions()
        {
            try
            {
                var apirequest = BuildAPIGetRequest(APISettings.GetSecurityQuestions);
                var apiHandler = new  APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apirequest, null, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<QuestionModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetSecurityQuestions error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Stores sign-in details and security answers for a new registration. SiteKey and Password
        /// are encrypted in place on the caller's RegisterUser before the body is built, so that
        /// object holds the encrypted values after the call.
        /// </summary>
        public async Task<bool> AddSigInDetails(RegisterUser registerUser, SecurityQuestionsAndAnswers securityquestion)
        {
            try
            {
                var apirequest = BuildAPIPOSTRequest(APISettings.AddSigInDetailsV2);

                if (!string.IsNullOrEmpty(registerUser.SiteKey))
                {
                    registerUser.SiteKey = UtilityHelper.EncryptString(AdminSettings.SecretKey, registerUser.SiteKey);
                }

                if (!string.IsNullOrEmpty(registerUser.Password))
                {
                    registerUser.Password = UtilityHelper.EncryptString(AdminSettings.SecretKey, registerUser.Password);
                }

                // Only AdUser, Password, SiteKey and UserName are copied from RegisterUser into
                // the request. The other registration fields are not sent by this call.
                var user = new Users
                {
                    AdUser = registerUser.AdUser,
                    Password = registerUser.Password,
                    SiteKey = registerUser.SiteKey,
                    UserName = registerUser.UserName
                };

                var requestJson = JsonConvert.SerializeObject(new AddSigInDetails { Users = user, SecurityQuestionsAndAnswers = securityquestion});
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apirequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    var status = DeserializeAPIResponseString(result.Response);
                    if (status.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AddSigInDetails error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Sends the consent e-mail for a registering user using only UserName and FullName.
        /// SendConsentEmailV2Async sends a larger body that includes the consent values.
        /// </summary>
        public async Task<bool> SendConsentEmailV1Async(RegisterUser registerUser)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.SendConsentEmailV1);
                var requestJson = JsonConvert.SerializeObject(new ConsentEmailParams()
                {
                    UserName = registerUser.UserName,
                    FullName = registerUser.FullName
                });

                var apiHandler = new APIHandler();
                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    var serverMessage = DeserializeAPIResponseString(result.Response);
                    return serverMessage.Equals("success", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SendConsentEmailAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Saves user preferences through the APISettings.SavePhone endpoint using
        /// AuthTokenType.ObraVoBearer. The reply must parse to true; SignConsentAsync shows how the
        /// untyped value is compared.
        /// </summary>
        public async Task<bool> SaveUserPreferenceAsync(UserPreferenceParams userPreference)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.SavePhone);

                var requestJson = JsonConvert.SerializeObject(userPreference);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //--try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    var serverMessage = JsonConvert.DeserializeObject(result.Response);
                    return serverMessage.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SavePhone error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Loads phone country codes with a GET request and AuthTokenType.ObraVoBasic. GetCountries
        /// reads its reply into the same CountryPhoneCodeModel list type.
        /// </summary>
        public async Task<List<CountryPhoneCodeModel>> GetPhoneCodes()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetPhoneCodesBasicAuth);

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<CountryPhoneCodeModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetPhoneCodes error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Loads the country list; only the endpoint differs from GetPhoneCodes. It returns null on
        /// failure.
        /// </summary>
        public async Task<List<CountryPhoneCodeModel>> GetCountries()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetCountriesBasicAuth);

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<CountryPhoneCodeModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetCountries error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Loads the profile for the given user id. The id is carried in the UserId field of
        /// GetMenuItemsParams, sent using AuthTokenType.ObraVoBearer.
        /// </summary>
        public async Task<UserProfileModel> GetUserProfile(string userid)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetUserProfile);

                var parameters = new GetMenuItemsParams()
                {
                    UserId = userid
                };
                var requestJson = JsonConvert.SerializeObject(parameters);

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<UserProfileModel>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ConsentDataAuthorisation error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Posts the whole UserProfileModel and returns true when the reply parses to true.
        /// </summary>
        public async Task<bool> SaveUserProfile(UserProfileModel userProfileModel)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.SaveUserProfile);

                var requestJson = JsonConvert.SerializeObject(userProfileModel);

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    var serverMessage = JsonConvert.DeserializeObject(result.Response);
                    return serverMessage.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SaveUserProfile error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Loads the states of a country with a GET request and AuthTokenType.ObraVoBearer.
        /// GetStatesAsync instead posts the code in a body using AuthTokenType.ObraVoBasic.
        /// </summary>
        public async Task<List<StateModel>> GetUserProfileStatesAsync(string CountryCode)
        {
            //Additional Headers: Authorization Bearer 
            //QueryString Parameter: countryCode

            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetStates);

                // The country code is appended as is. Example: "US" makes the endpoint end in
                // ?countryCode=US, and a null code leaves ?countryCode= with nothing after it. The
                // retry reuses the same request, so the query is not appended twice.
                apiRequest.EndPoint = apiRequest.EndPoint + "?countryCode=" + CountryCode;

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<StateModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SaveStates error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Posts the user id as a number and returns true when the reply parses to true.
        /// </summary>
        public async Task<bool> GetErSms(string userid)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetErSms);

                // Int32.Parse throws FormatException for a non-numeric id and OverflowException
                // for a value beyond the Int32 range. Either is caught, and false is returned
                // before any request is sent.
                var parameters = new ErSmsParams()
                {
                    UserId = Int32.Parse(userid)
                };
                var requestJson = JsonConvert.SerializeObject(parameters);

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    var serverMessage = JsonConvert.DeserializeObject(result.Response);
                    return serverMessage.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetErSms error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Loads the help configuration for an employer id using AuthTokenType.ObraVoBearer. It
        /// returns null on failure.
        /// </summary>
        public async Task<HelpConfigModel> GetHelpConfigurationAsync(string employerId)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetHelpConfigurationByEmployer);
                var parameters = new GetHelpConfigParams()
                {
                    EmployerId = employerId
                };
                var requestJson = JsonConvert.SerializeObject(parameters);

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<HelpConfigModel>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ConsentDataAuthorisation error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Exchanges the stored access and refresh tokens for new ones; every 401 retry in this
        /// class depends on this step. It returns true when both new tokens arrive and are stored
        /// in AdminSettings.User, or when a repeated password check completes. A 400 or 404 status
        /// leads either to that password check or to an alert followed by logout. A null
        /// AdminSettings.User returns false without any request.
        /// </summary>
        public async Task<bool> GetRefreshToken()
        {
            try
            {
                if (AdminSettings.User != null)
                {
                    var apiRequest = BuildAPIPOSTRequest(APISettings.RefreshToken);
                    // Both the current access token and the refresh token RT are sent, using
                    // AuthTokenType.ObraVoBasic rather than the bearer token being replaced.
                    var requestJson = JsonConvert.SerializeObject(new RefreshTokenParams { AccessToken = AdminSettings.User.Token, RefreshToken = AdminSettings.User.RT });
                    var apiHandler = new APIHandler();
                    var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                    if (result.Successful)
                    {
                        // This check sits inside the Successful branch, so this path runs only for
                        // results that APIHandler marks Successful while carrying a 400 or 404
                        // status.
                        if ((result.StatusCode.Equals(HttpStatusCode.BadRequest)) || (result.StatusCode.Equals(HttpStatusCode.NotFound)))
                        {
                            if (AdminSettings.User != null)
                            {
                                // A new password check is offered only to SSO users or when
                                // PreferencesHelper.AuthenticationData holds data. It also needs a
                                // non-empty user name.
                                if (AdminSettings.User.SSOFlag == true || !string.IsNullOrEmpty(PreferencesHelper.AuthenticationData))
                                {

                                    if (!string.IsNullOrEmpty(AdminSettings.User.UserName))
                                    {
                                        // InvokeVerifyPassword(true) runs the password check. If
                                        // it completes, true is returned, and the caller resends
                                        // its request with whatever tokens that step left in
                                        // AdminSettings.User.
                                        var pageResult = await VerifyPasswordHelper.InvokeVerifyPassword(true);
                                        if (pageResult.Completed)
                                        {
                                            return true;
                                        }

                                    }
                                }
                            }

                            // The alert is queued onto the main thread and not awaited, so false
                            // is returned before it appears. Logout(false) runs only after the
                            // alert is dismissed.
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await Application.Current.MainPage.DisplayAlert(Resx.AppResources.Alert, Resx.AppResources.Login_again_security_alert, "OK");
                                ((App)Application.Current).Logout(false);
                            });

                            // The current device token is saved as PreviousDeviceToken, as
                            // DeleteDevice also does, before false is returned.
                            PreferencesHelper.PreviousDeviceToken = PreferencesHelper.DeviceToken;

                            return false;
                        }

                        // A normal reply is parsed into RefreshTokenParams, the same type used for
                        // the request, and AccessToken and RefreshToken are read back out of it.
                        var tokenResponse = JsonConvert.DeserializeObject<RefreshTokenParams>(result.Response, _jsonSerializerSettings);
                        // Both tokens must be non-empty. If either is missing, nothing is stored
                        // and the method falls through to return false.
                        if (!string.IsNullOrEmpty(tokenResponse.AccessToken) && !string.IsNullOrEmpty(tokenResponse.RefreshToken))
                        {
                            AdminSettings.User.Token = tokenResponse.AccessToken;
                            AdminSettings.User.RT = tokenResponse.RefreshToken;

                            // The tokens are written to AdminSettings.User in every case, but
                            // copied into PreferencesHelper only when DeviceInfo.Platform is
                            // known. This mirrors the "Unit Testing" branch in VerifyPassword.
                            if (Xamarin.Essentials.DeviceInfo.Platform != Xamarin.Essentials.DevicePlatform.Unknown)
                            {
                                PreferencesHelper.AccessToken = tokenResponse.AccessToken;
                                PreferencesHelper.RefreshToken = tokenResponse.RefreshToken;
                            }

                            // Returning true here tells the calling method to resend its request
                            // once with the new token.
                            return true;
                        }
                        else
                            Console.WriteLine("GetRefreshToken - returned null value for tokens");

                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetToken error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            // Reached for a null user, an unsuccessful refresh call, missing tokens in the reply,
            // or an exception.
            return false;
        }

        /// <summary>
        /// Loads the time-zone list with a GET request, no body, and AuthTokenType.ObraVoBearer.
        /// </summary>
        public async Task<List<TimeZoneModel>> GetTimezonesBearerAuthAsync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetTimezonesBearerAuth);

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<TimeZoneModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetTimezones error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Checks a security answer for a user name and returns true when the reply parses to true.
        /// None of the fields are encrypted.
        /// </summary>
        public async Task<bool> VerifyUserSecurityQuestion(string userName, string questionId, string answer)
        {
            try
            {
                var apirequest = BuildAPIPOSTRequest(APISettings.VerifyUserSecurityQuestion);
                var parameters = new VerifyUserSecurityQuestion { UserName = userName, QuestionId = questionId, Answer = answer };
                var requestJson = JsonConvert.SerializeObject(parameters);
                var apiHandler = new  APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apirequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    var serverMessage = JsonConvert.DeserializeObject(result.Response);
                    return serverMessage.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("VerifyUserSecurityQuestion error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Downloads the survey pass as raw bytes. ExecuteDownloadRequest takes no AuthTokenType,
        /// and there is no 401 check or retry around it.
        /// </summary>
        public async Task<byte[]> DownloadSurveyPassFileAsync(PassBookRequest apiparams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.SurveyPassBook);
                // We use a custom timeout here because we need to build/sign a lot of data
                // server-side in order to create the iOS pass data blob. This would otherwise
                // timeout before the server had a chance to return
                apiRequest.Timeout = DOWNLOAD_TIME_OUT;
                var requestJson = JsonConvert.SerializeObject(apiparams);

                var apiHandler = new APIHandler();

                // Whatever ExecuteDownloadRequest returns, including null, is passed straight
                // through to the caller.
                return await apiHandler.ExecuteDownloadRequest(apiRequest, requestJson);
            }
            catch (Exception ex)
            {
                Console.WriteLine("DownloadSurveyPassFileAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Follows the same flow as DownloadSurveyPassFileAsync, with the test-result pass endpoint
        /// and the caller's TestingPassRequestParams.
        /// </summary>
        public async Task<byte[]> DownloadTestResultPassFileAsync(TestingPassRequestParams apiparams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.TestResultPassBook);
                // We use a custom timeout here because we need to build/sign a lot of data
                // server-side in order to create the iOS pass data blob. This would otherwise
                // timeout before the server had a chance to return
                apiRequest.Timeout = DOWNLOAD_TIME_OUT;
                var requestJson = JsonConvert.SerializeObject(apiparams);

                var apiHandler = new APIHandler();

                return await apiHandler.ExecuteDownloadRequest(apiRequest, requestJson);
            }
            catch (Exception ex)
            {
                Console.WriteLine("DownloadTestResultPassFileAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Builds its own body from AdminSettings.UserId and the signed-in user's EmployerId and
        /// PreferedLanguage. If AdminSettings.User is null, building the body throws and the catch
        /// returns null.
        /// </summary>
        public async Task<byte[]> DownloadAttestationPassFileAsync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.AttestationWalletPass);
                // We use a custom timeout here because we need to build/sign a lot of data
                // server-side in order to create the iOS pass data blob. This would otherwise
                // timeout before the server had a chance to return
                apiRequest.Timeout = DOWNLOAD_TIME_OUT;
                var apiParams = new UserIdEmployerIdLangParams()
                {
                    UserId = AdminSettings.UserId,
                    EmployerId = AdminSettings.User.EmployerId,
                    LangKey = AdminSettings.User.PreferedLanguage
                };
                var requestJson = JsonConvert.SerializeObject(apiParams);

                var apiHandler = new APIHandler();

                return await apiHandler.ExecuteDownloadRequest(apiRequest, requestJson);
            }
            catch (Exception ex)
            {
                Console.WriteLine("DownloadSurveyPassFileAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Fetches the testing package status for caller-supplied user details using
        /// AuthTokenType.ObraVoBasic. The user name is sent unencrypted and there is no 401 retry.
        /// </summary>
        public async Task<TestingStatusModel> EmployeesTestingPackageBasicAuthAsync(string userId, string userName, bool isMFA)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.EmployeesTestingPackageBasicAuth);
                var requestJson = JsonConvert.SerializeObject(new TestingPackageRequestParams()
                {
                    UserId = userId,
                    UserName = userName,
                    IsMFA = isMFA
                });

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<TestingStatusModel>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("TestingConsentAvailableBasicAuthAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Sends the same request shape as the basic variant, but UserId, UserName and IsMFA come
        /// from AdminSettings.User. The call uses AuthTokenType.ObraVoBearer with the
        /// refresh-and-retry step.
        /// </summary>
        public async Task<TestingStatusModel> EmployeesTestingPackageBearerAuthAsync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.EmployeesTestingPackageBearerAuth);
                var parameters = new TestingPackageRequestParams()
                {
                    UserId = AdminSettings.User.UserId,
                    UserName = AdminSettings.User.UserName,
                    IsMFA = AdminSettings.User.IsMFA,
                };
                var requestJson = JsonConvert.SerializeObject(parameters);

                var api = new APIHandler();

                var result = await api.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        // Relogin and try API again
                        result = await api.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<TestingStatusModel>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("EmployeesTestingPackageBearerAuthAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Fetches consent text with the fixed ConsentType 1. The user name is encrypted with
        /// AdminSettings.SecretKey, and ConsentLanguage is the name of the LanguageKey enum member.
        /// </summary>
        public async Task<ConsentDataModel> GetConsentBasicAuthAsync(string userName, LanguageKey language)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetConsentBasicAuth);
                var requestJson = JsonConvert.SerializeObject(new ConsentRequestParams()
                {
                    UserName = UtilityHelper.EncryptString(AdminSettings.SecretKey, userName),
                    ConsentType = 1,
                    ConsentLanguage = language.ToString()
                });

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<ConsentDataModel>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetConsentBasicAuthAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Saves a signed consent using AuthTokenType.ObraVoBasic. The UserName of the caller's
        /// ConsentUpdateModel is overwritten with its encrypted form before serializing, so the
        /// object holds the encrypted name afterwards.
        /// </summary>
        public async Task<bool> SaveSignedConsentBasicAuthAsync(ConsentUpdateModel consentUpdate)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.SaveSignedConsentBasicAuth);

                consentUpdate.UserName = UtilityHelper.EncryptString(AdminSettings.SecretKey, consentUpdate.UserName);
                var requestJson = JsonConvert.SerializeObject(consentUpdate);

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    // The reply must be an object whose Response field equals "success", ignoring
                    // case. A null Response makes Equals throw into the catch, which returns
                    // false.
                    return JsonConvert.DeserializeObject<APISuccessParams>(result.Response, _jsonSerializerSettings).Response.Equals("success", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SaveSignedConsentBasicAuthAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// This is the bearer counterpart of SaveSignedConsentBasicAuthAsync. The user name is sent
        /// as given, without encryption, and the same Response check decides the result.
        /// </summary>
        public async Task<bool> SaveSignedConsentAuthenticationAsync(ConsentUpdateModel consentUpdate)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.SaveSignedConsentAuth);
                var requestJson = JsonConvert.SerializeObject(consentUpdate);

                var api = new APIHandler();

                var result = await api.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        // Relogin and try API again
                        result = await api.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<APISuccessParams>(result.Response, _jsonSerializerSettings).Response.Equals("success", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetConsentBasicAuthAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Loads testing results for the caller's parameters through the V2 endpoint using
        /// AuthTokenType.ObraVoBearer.
        /// </summary>
        public async Task<List<TestingResultModel>> GetTestingResultsAsync(TestingResultsParams testingResultsParams)
        {
            try 
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetTestingResultsV2);

                var requestJson = JsonConvert.SerializeObject(testingResultsParams);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<TestingResultModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetTestingResults error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Unlike the pass downloads, this document goes through ExecuteAPIRequest with the
        /// refresh-and-retry step. It arrives as a Base64 string in a JSON body.
        /// </summary>
        public async Task<byte[]> DownloadTestingResultDocumentAsync(TestingResulstDownloadParams testingResulstDownloadParams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetTestingResultDocumentDownload);
                apiRequest.Timeout = DOWNLOAD_TIME_OUT;// 30 seconds

                var requestJson = JsonConvert.SerializeObject(testingResulstDownloadParams);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    // The quoted body is unwrapped and then decoded. Example: "AAEC" in quotes
                    // becomes AAEC and decodes to the three bytes 0, 1 and 2. Text that is not
                    // valid Base64 throws FormatException, which ends as a null return.
                    return Convert.FromBase64String(DeserializeAPIResponseString(result.Response));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("DownloadTestingResultDocumentAsync Exception : " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Posts the package agreement parameters and returns the reply cast directly to bool.
        /// </summary>
        public async Task<bool> EmployeePackageAgreementAsync(EmployeePackageAgreementParams apiparams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.EmployeePackageAgreement);
                var requestJson = JsonConvert.SerializeObject(apiparams);

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    // The cast needs a JSON boolean. A quoted "true" parses to a string, so the
                    // cast throws InvalidCastException, and a JSON null throws on unboxing. Both
                    // end in the catch and return false.
                    return (bool)JsonConvert.DeserializeObject(result.Response);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("EmployeePackageAgreementAsync Exception : " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Fetches the app version and update status with a GET request, no body,
        /// AuthTokenType.ObraVoBasic, and the final handler argument set to true.
        /// </summary>
        public async Task<VersionUpdateModel> GetAppVersionAndUpdateStatusAsync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetAppVersionAndUpdateStatus);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBasic, true);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<VersionUpdateModel>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetAppVersionAndUpdateStatus error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Looks up testing demographics by the encrypted user name. The returned Email and Phone
        /// are decrypted with AdminSettings.SecretKey, and the received value is kept for any field
        /// DecryptString returns null for.
        /// </summary>
        public async Task<UserTestingDemographicInfoModel> GetTestingDemographicInfoByUserNameAsync(string userName)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetTestingDemographicInfoByUserNameBasicAuth);
                var requestJson = JsonConvert.SerializeObject(new TestingDemographicParams()
                {
                    UserName = UtilityHelper.EncryptString(AdminSettings.SecretKey, userName)
                });

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    var userInfo = JsonConvert.DeserializeObject<UserTestingDemographicInfoModel>(result.Response, _jsonSerializerSettings);
                    //--decrypting phone and email---
                    var decryptedEmail = UtilityHelper.DecryptString(AdminSettings.SecretKey, userInfo.Email);
                    if (decryptedEmail != null)
                        userInfo.Email = decryptedEmail;

                    var decryptedPhone = UtilityHelper.DecryptString(AdminSettings.SecretKey, userInfo.Phone);
                    if (decryptedPhone != null)
                        userInfo.Phone = decryptedPhone;
                    return userInfo;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetTestingDemographicInfoByUserNameAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Loads the gender list with a GET request using AuthTokenType.ObraVoBasic. GetRaceAsync
        /// and GetEthnicityAsync have the same shape with their own endpoints and models.
        /// </summary>
        public async Task<List<GenderModel>> GetGenderAsync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetGenderBasicAuth);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<GenderModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetGenderAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads the race options in the same way as GetGenderAsync and returns null on failure.
        /// </summary>
        public async Task<List<RaceModel>> GetRaceAsync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetRaceBasicAuth);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<RaceModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetRaceAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads the ethnicity options in the same way as GetGenderAsync and returns null on
        /// failure.
        /// </summary>
        public async Task<List<EthnicityModel>> GetEthnicityAsync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetEthnicityBasicAuth);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<EthnicityModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetEthnicityAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Posts the country code in a StateParams body using AuthTokenType.ObraVoBasic.
        /// GetUserProfileStatesAsync fetches states by query string under the bearer token instead.
        /// </summary>
        public async Task<List<StateModel>> GetStatesAsync(string countryCode)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetStatesBasicAuth);
                var requestJson = JsonConvert.SerializeObject(new StateParams() { CountryCode = countryCode });

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<StateModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetStatesAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads the cities of a country and state. Both codes are sent as given in CityParams,
        /// using AuthTokenType.ObraVoBasic.
        /// </summary>
        public async Task<List<CityModel>> GetCitiesAsync(string countryCode, string stateCode)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetCitiesBasicAuth);
                var requestJson = JsonConvert.SerializeObject(new CityParams() { CountryCode = countryCode, StateCode = stateCode });

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<CityModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetCitiesAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Reuses CityParams for the county lookup, so counties are requested with the same two
        /// codes as cities.
        /// </summary>
        public async Task<List<CountyModel>> GetCountiesAsync(string countryCode, string stateCode)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetCountiesBasicAuth);
                var requestJson = JsonConvert.SerializeObject(new CityParams() { CountryCode = countryCode, StateCode = stateCode });

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<CountyModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetCountiesAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Saves demographic details using AuthTokenType.ObraVoBasic. UserName, Phone and Email are
        /// encrypted in place on the caller's object when non-empty; null or empty fields are sent
        /// unchanged.
        /// </summary>
        public async Task<bool> AddDemographicDetailsAsync(SaveUserDemographicParams saveUserDemographicParams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.AddDemographicDetailsBasicAuth);

                if (!string.IsNullOrEmpty(saveUserDemographicParams.UserName))
                {
                    saveUserDemographicParams.UserName = UtilityHelper.EncryptString(AdminSettings.SecretKey, saveUserDemographicParams.UserName);
                }
                if (!string.IsNullOrEmpty(saveUserDemographicParams.Phone))
                {
                    saveUserDemographicParams.Phone = UtilityHelper.EncryptString(AdminSettings.SecretKey, saveUserDemographicParams.Phone);
                }
                if (!string.IsNullOrEmpty(saveUserDemographicParams.Email))
                {
                    saveUserDemographicParams.Email = UtilityHelper.EncryptString(AdminSettings.SecretKey, saveUserDemographicParams.Email);
                }

                var requestJson = JsonConvert.SerializeObject(saveUserDemographicParams);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    // Returns true only when the reply's Response field equals "success", ignoring
                    // case.
                    return JsonConvert.DeserializeObject<APISuccessParams>(result.Response, _jsonSerializerSettings).Response.Equals("success", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AddDemographicDetailsAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Fetches the app rating status with a GET request, no body, and
        /// AuthTokenType.ObraVoBasic.
        /// </summary>
        public async Task<AppRatingModel> MobileAppRatingStatusAsync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.MobileAppRatingStatusBasicAuth);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<AppRatingModel>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("MobileAppRatingStatusAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Loads the employer model for AdminSettings.UserId using AuthTokenType.ObraVoBearer. It
        /// is the only GET request in this class that hands ExecuteAPIRequest a body.
        /// </summary>
        public async Task<EmployerModel> GetGetEmployersBearerAuthAsync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetEmployersBearerAuth);
                var requestJson = JsonConvert.SerializeObject(new UserIdOnlyParams()
                {
                    UserId = AdminSettings.UserId
                });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<EmployerModel>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetGetEmployersBearerAuthAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads testing demographics by user id under the bearer token. The reply is JSON text
        /// inside a JSON string and is unwrapped before parsing. Unlike the by-name variant, no
        /// fields are decrypted here.
        /// </summary>
        public async Task<UserTestingDemographicInfoModel> GetTestingDemographicInfoByUserIdBearerAuthAsync(string userId)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetTestingDemographicInfoBuUserIdBearerAuth);
                var requestJson = JsonConvert.SerializeObject(new UserIdOnlyParams()
                {
                    UserId = userId
                });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    // The body is a JSON object sent as a quoted, escaped string. It is unwrapped
                    // once with singleTrim so the inner property quotes survive, then parsed as
                    // the model. A full trim would leave the inner quotes in place as well.
                    return JsonConvert.DeserializeObject<UserTestingDemographicInfoModel>(DeserializeAPIResponseString(result.Response, true), _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetTestingDemographicInfoBuUserIdBearerAuthAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Posts a new test and returns the created AddedTestModel. As in the demographic lookup,
        /// the reply is a quoted JSON string that is unwrapped once before parsing.
        /// </summary>
        public async Task<AddedTestModel> AddNewTestBearerAuthAsync(AddTestingParams addTesting)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.AddNewTestBearerAuth);
                var requestJson = JsonConvert.SerializeObject(addTesting);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<AddedTestModel>(DeserializeAPIResponseString(result.Response, true), _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AddNewTestBearerAuthAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads the user's test list for the given filter. The reply is parsed directly, without
        /// unwrapping.
        /// </summary>
        public async Task<List<AddedTestModel>> GetTestingListBearerAuthAsync(TestingListParams testingListParams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetTestingListBearerAuth);
                var requestJson = JsonConvert.SerializeObject(testingListParams);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<AddedTestModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetTestingListBearerAuthAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Checks users by id through the V2 endpoint and returns the matching ObravoUserModel
        /// list, or null on failure.
        /// </summary>
        public async Task<List<ObravoUserModel>> CheckObraVoUserByIdAync(ObravoUserParams obravoUserParams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.CheckObraVoUserByIdV2);
                var requestJson = JsonConvert.SerializeObject(obravoUserParams);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<ObravoUserModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CheckObraVoUserByIdAync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Asks whether the medical history section is visible for the signed-in user's employer.
        /// </summary>
        public async Task<bool> CheckMedicalHistoryVisibilityAync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.CheckMedicalHistory);
                // The body is EmployerId serialized on its own, a bare JSON value rather than an
                // object with named fields.
                var requestJson = JsonConvert.SerializeObject(AdminSettings.User.EmployerId);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    // Convert.ToBoolean accepts a JSON boolean and also a quoted "true" or
                    // "false". A JSON null gives false, and other text throws FormatException into
                    // the catch.
                    return Convert.ToBoolean(JsonConvert.DeserializeObject(result.Response));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CheckMedicalHistoryVisibilityAync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Loads the medical history view status for AdminSettings.User.UserId.
        /// </summary>
        public async Task<ViewStatusMedicalHistoryModel> GetViewStatusInMedicalHistory()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetViewStatusInMedicalHistory);
                var requestJson = JsonConvert.SerializeObject(new UserIdOnlyParams()
                {
                    UserId = AdminSettings.User.UserId
                });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<ViewStatusMedicalHistoryModel>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetViewStatusInMedicalHistory error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads all manufacturers with a GET request under the bearer token.
        /// </summary>
        public async Task<List<ManufacturerModel>> GetAllManufacturersAync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetAllManufacturers);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<ManufacturerModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetAllManufacturersAync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads the lab list with a GET request under the bearer token, as VendorModel items.
        /// </summary>
        public async Task<List<VendorModel>> GetLabListAync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetLabList);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<VendorModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetLabListAync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Asks whether a lab testing upload is required for the signed-in user. It returns true
        /// only when the reply parses to true.
        /// </summary>
        public async Task<bool> GetLabTestingUploadRequiredStatusAsync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.CheckLabTestingUploadRequired);
                var requestJson = JsonConvert.SerializeObject(new UserIdOnlyParams()
                {
                    UserId = AdminSettings.User.UserId
                });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    var serverMessage = JsonConvert.DeserializeObject(result.Response);
                    return serverMessage.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetLabListAync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Loads the vaccine list with a GET request under the bearer token.
        /// </summary>
        public async Task<List<VaccineModel>> GetVaccinesAsync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetVaccines);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<VaccineModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetVaccinesAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads the products that match the filter in VaccineProductParams.
        /// </summary>
        public async Task<List<VaccineProductModel>> GetVaccineProductsAsync(VaccineProductParams vaccineProductParams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetVaccineProducts);
                var requestJson = JsonConvert.SerializeObject(vaccineProductParams);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<VaccineProductModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetVaccineProductsAync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads medical history documents for the caller's filter under the bearer token.
        /// </summary>
        public async Task<List<MHDocumentModel>> GetMedicalHistoryDocumentsAsync(MedicalHistoryDocumentParams medicalHistoryDocumentParams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetMedicalHistoryDocuments);
                var requestJson = JsonConvert.SerializeObject(medicalHistoryDocumentParams);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<MHDocumentModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetDocumentsAync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads every test type with a GET request.
        /// </summary>
        public async Task<List<TestTypeModel>> GetAllTestTypesAync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetAllTestTypes);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<TestTypeModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetAllTestTypes error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads the antibody titer testing purposes with a GET request.
        /// </summary>
        public async Task<List<AntiBodyTiterTestingPurposeModel>> GetAntiBodyTestingPurposeAync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetAntibodyTiterTestingPurposeType);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<AntiBodyTiterTestingPurposeModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetAntiBodyTestingPurposeAync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads the antibody titer result types into AntibodyTiterResultModel items.
        /// </summary>
        public async Task<List<AntibodyTiterResultModel>> GetAntibodyTiterResultTypesAsync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetAntibodyTiterResultTypes);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<AntibodyTiterResultModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetAntibodyTiterResultTypes error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads the lab testing result types. They deserialize into the same
        /// AntibodyTiterResultModel type as the titer result types.
        /// </summary>
        public async Task<List<AntibodyTiterResultModel>> GetLabTestingResultTypesAync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetLabTestingResultTypes);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<AntibodyTiterResultModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetLabTestingResultTypesAync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Sends a medical history entry and its documents as one upload through
        /// ExecuteMedicalHistoryDocumentUploadRequest. The model's fields travel as string
        /// key/value pairs alongside the documents, with the usual 401 refresh and retry. Returns
        /// whether the server's message starts with "Success", together with that message, or
        /// (false, "") on failure.
        /// </summary>
        public async Task<(bool baseModelStatus, string responseMsg)> AddMedicalHistoryDetailsAync(List<MHDocumentModel> documents, AddEditMedicalHistoryModel addEditMedicalHistoryModel)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.AddOrEditMedicalHistoryDetails);

                //converting model into key value pairs
                System.Reflection.PropertyInfo[] PropertyInfos = addEditMedicalHistoryModel.GetType().GetProperties();
                // Each public property with a non-null value becomes an entry named after the
                // property, with ToString() as its value. Example: an int property of 5 gives "5",
                // a bool true gives "True", a DateTime follows the current culture's format, and a
                // null property is left out.
                var paramDict = new Dictionary<string, string>();
                foreach (var PropertyInfo in PropertyInfos)
                {
                    if (PropertyInfo.GetValue(addEditMedicalHistoryModel, null) != null)
                    {
                        paramDict.Add(PropertyInfo.Name, PropertyInfo.GetValue(addEditMedicalHistoryModel, null).ToString());
                    }
                }

                var apiHandler = new APIHandler();

                // The document list and the dictionary are passed as built, and the same pair is
                // sent again on the retry.
                var result = await apiHandler.ExecuteMedicalHistoryDocumentUploadRequest(apiRequest, documents, paramDict, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteMedicalHistoryDocumentUploadRequest(apiRequest, documents, paramDict, false);
                    }
                }
                if (result.Successful)
                {
                    var successParams = JsonConvert.DeserializeObject<APISuccessParams>(result.Response, _jsonSerializerSettings);

                    // This is a culture-invariant, case-insensitive search for "Success" in the
                    // message. A null message makes IndexOf throw ArgumentNullException, which the
                    // catch turns into (false, "").
                    var successIndex = CultureInfo.InvariantCulture.CompareInfo.IndexOf(successParams.Response, "Success", CompareOptions.IgnoreCase);
                    // Only a match at the very start counts. Example: "success: saved" gives index
                    // 0 and true. "Upload Success" gives 7 and "Failed" gives -1; both are false,
                    // though the message is still returned.
                    var status = successIndex == 0;
                    return new ValueTuple<bool, string>(status, successParams.Response);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AddMedicalHistoryDetailsAync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            // The failure path returns an empty message rather than null, so responseMsg is not
            // null here.
            return new ValueTuple<bool, string>(false, "");
        }
        /// <summary>
        /// Has the same body as AddMedicalHistoryDetailsAync. It posts to the same
        /// APISettings.AddOrEditMedicalHistoryDetails endpoint with the same field conversion and
        /// the same rule for the result.
        /// </summary>
        public async Task<(bool baseModelStatus, string responseMsg)> EditMedicalHistoryDetailsAync(List<MHDocumentModel> documents, AddEditMedicalHistoryModel addEditMedicalHistoryModel)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.AddOrEditMedicalHistoryDetails);

                //converting model into key value pairs
                System.Reflection.PropertyInfo[] PropertyInfos = addEditMedicalHistoryModel.GetType().GetProperties();
                var paramDict = new Dictionary<string, string>();
                foreach (var PropertyInfo in PropertyInfos)
                {
                    if(PropertyInfo.GetValue(addEditMedicalHistoryModel, null) != null)
                        paramDict.Add(PropertyInfo.Name, PropertyInfo.GetValue(addEditMedicalHistoryModel, null).ToString());
                }

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteMedicalHistoryDocumentUploadRequest(apiRequest, documents, paramDict, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteMedicalHistoryDocumentUploadRequest(apiRequest, documents, paramDict, false);
                    }
                }
                if (result.Successful)
                {
                    var successParams = JsonConvert.DeserializeObject<APISuccessParams>(result.Response, _jsonSerializerSettings);

                    var successIndex = CultureInfo.InvariantCulture.CompareInfo.IndexOf(successParams.Response, "Success", CompareOptions.IgnoreCase);
                    var status = successIndex == 0;
                    return new ValueTuple<bool, string>(status, successParams.Response);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("EditMedicalHistoryDetailsAync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return new ValueTuple<bool, string>(false,"");
        }

        /// <summary>
        /// Deletes a medical history entry and returns true when the reply object's Response equals
        /// "Success", ignoring case.
        /// </summary>
        public async Task<bool> DeleteMedicalHistoryDetailsAync(DeleteMedicalHistoryDetailParams deleteMedicalHistoryDetailParams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.DeleteMedicalHistoryDetails);
                var requestJson = JsonConvert.SerializeObject(deleteMedicalHistoryDetailParams);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    var serverMessage = JsonConvert.DeserializeObject<APISuccessParams>(result.Response, _jsonSerializerSettings);
                    return serverMessage.Response.Equals("Success", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("DeleteMedicalHistoryDetails error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Loads the medical history entries of one type for the signed-in user.
        /// </summary>
        public async Task<List<MedicalHistoryDetailModel>> GetMedicalHistoryDetailsAsync(MedicalHistoryType medicalHistoryType)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetMedicalHistoryDetails);
                // Type is sent as the name of the MedicalHistoryType member. A non-numeric
                // AdminSettings.User.UserId throws in long.Parse, and null is returned before any
                // request is sent.
                var requestJson = JsonConvert.SerializeObject(new GetMedicalHistoryDetailParams()
                {
                    UserId = long.Parse(AdminSettings.User.UserId),
                    Type=medicalHistoryType.ToString()
                });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<MedicalHistoryDetailModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CheckObraVoUserByIdAync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Downloads a medical history document under the bearer token, using the longer
        /// DOWNLOAD_TIME_OUT. The body is a quoted Base64 string, decoded as in
        /// DownloadTestingResultDocumentAsync.
        /// </summary>
        public async Task<byte[]> DownloadMedicalHistoryDocumentAsync(DownloadMedicalHistoryDocumentParams apiparams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.DownloadMedicalHistoryDocument);
                apiRequest.Timeout = DOWNLOAD_TIME_OUT;
                var requestJson = JsonConvert.SerializeObject(apiparams);

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return Convert.FromBase64String(DeserializeAPIResponseString(result.Response));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("DownloadMedicalHistoryDocumentAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Asks whether vaccination info exists for the signed-in user. It returns true only when
        /// the reply parses to true.
        /// </summary>
        public async Task<bool> GetVaccinatedInfoAsync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetVaccinatedInfo);
                var requestJson = JsonConvert.SerializeObject(new UserIdOnlyParams()
                {
                    UserId = AdminSettings.User.UserId
                });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    var serverMessage = JsonConvert.DeserializeObject(result.Response);
                    return serverMessage.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetVaccinatedInfoAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Lists vendors for a user name sent unencrypted using AuthTokenType.ObraVoBasic, with no
        /// 401 retry.
        /// </summary>
        public async Task<List<VendorModel>> GetVendorAsync(string userName)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetVendorBasicAuth);
                var requestJson = JsonConvert.SerializeObject(new VerifyUserNameParams() { UserName = userName });

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<VendorModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetVendorAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Asks whether antibody titer info exists for the signed-in user, using the same
        /// true-parsing rule.
        /// </summary>
        public async Task<bool> GetAntibodyTitersInfoAsync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetAntibodyTitersInfo);
                var requestJson = JsonConvert.SerializeObject(new UserIdOnlyParams()
                {
                    UserId = AdminSettings.User.UserId
                });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    var serverMessage = JsonConvert.DeserializeObject(result.Response);
                    return serverMessage.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetAntibodyTitersInfo error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Asks whether lab testing info exists for the signed-in user, using the same true-parsing
        /// rule.
        /// </summary>
        public async Task<bool> GetLabTestingInfoAsync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetLabTestingInfo);
                var requestJson = JsonConvert.SerializeObject(new UserIdOnlyParams()
                {
                    UserId = AdminSettings.User.UserId
                });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    var serverMessage = JsonConvert.DeserializeObject(result.Response);
                    return serverMessage.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetLabTestingInfo error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Saves Sonde file details and returns true when the reply parses to true. A JSON null
        /// reply throws on ToString() and becomes false.
        /// </summary>
        public async Task<bool> SaveSondeFileDetailsAtObraVo(SaveSondeFileParams saveSondeFileParams)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.SaveSondeFile);

                var requestJson = JsonConvert.SerializeObject(saveSondeFileParams);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject(result.Response).ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SaveSondeFileDetailsToObraVo error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Saves the Sonde user model and returns true when the reply parses to true.
        /// </summary>
        public async Task<bool> SaveSondeUserToObraVoAsync(SondeUserDetailsModel sondeUserDetailsModel)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.SaveSondeUserDetail);
                var requestJson = JsonConvert.SerializeObject(sondeUserDetailsModel);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject(result.Response).ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SaveSondeUserToObraVoAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Loads the Sonde user details for the signed-in user under the bearer token.
        /// </summary>
        public async Task<SondeUserDetailsModel> GetSondeUserDetailsFromObraVoAsync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetUserAvailableSonde);
                var requestJson = JsonConvert.SerializeObject(new UserIdOnlyParams()
                {
                    UserId = AdminSettings.User.UserId
                });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    // The body is parsed twice. The first parse gives a value whose ToString() is
                    // JSON text, for instance the content of a quoted JSON string; the second
                    // reads that text as SondeUserDetailsModel.
                    var response = JsonConvert.DeserializeObject(result.Response).ToString();
                    return JsonConvert.DeserializeObject<SondeUserDetailsModel>(response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetSondeUserDetailsFromObraVoAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads the attestation for the signed-in user. The server replies with a list, and only
        /// its first entry is used.
        /// </summary>
        public async Task<EmployeeAttestationModel> GetEmployeeAttestationAsync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetAttestationInfo);

                var requestJson = JsonConvert.SerializeObject(new UserIdOnlyParams()
                {
                    UserId = AdminSettings.User.UserId
                });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    var response = JsonConvert.DeserializeObject<List<EmployeeAttestationModel>>(result.Response, _jsonSerializerSettings);
                    // A null or empty list gives null. When the list has several entries, all but
                    // the first are dropped.
                    if(response!=null && response.Count>0)
                    return response.FirstOrDefault();
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetEmployeeAttestationAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Saves an attestation for AdminSettings.User, sending its UserId and EmployerId in the
        /// lower-case userId and employerId fields. Only an unwrapped "success" reply counts as
        /// true.
        /// </summary>
        public async Task<bool> SaveEmployeeAttestationAsync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.SaveAttestationInfo);

                var requestJson = JsonConvert.SerializeObject(new UserIdEmployerIdParams() { userId=AdminSettings.User.UserId, employerId = AdminSettings.User.EmployerId });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    var status = DeserializeAPIResponseString(result.Response);
                    if (status.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SaveEmployeeAttestationAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Asks whether self-ordering is available to the signed-in user.
        /// </summary>
        public async Task<bool> CheckSelfOrderingVisibilityAsync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.CheckSelfOrdering);

                var requestJson = JsonConvert.SerializeObject(new UserIdOnlyParams()
                {
                    UserId = AdminSettings.User.UserId
                });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    // An empty body returns false without parsing. Otherwise Convert.ToBoolean
                    // reads a JSON boolean or a "true"/"false" string.
                    if(!String.IsNullOrEmpty(result.Response))
                        return Convert.ToBoolean(JsonConvert.DeserializeObject(result.Response));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CheckSelfOrderingVisibilityAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Loads the order details for the signed-in user. An empty body gives null without any
        /// parsing.
        /// </summary>
        public async Task<UserOrderInfoModel> GetEmployeeOrderDetailsByUserIdBearerAuthAsync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetEmployeeOrderDetails);
                var requestJson = JsonConvert.SerializeObject(new UserIdOnlyParams()
                {
                    UserId = AdminSettings.User.UserId
                });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    if (!String.IsNullOrEmpty(result.Response))
                        return JsonConvert.DeserializeObject<UserOrderInfoModel>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetEmployeeOrderDetailsByUserIdBearerAuthAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }
        
        /// <summary>
        /// Loads the test kit types that the signed-in user can self-order.
        /// </summary>
        public async Task<List<TestKitTypeModel>> GetSelfOrderingTestKitTypesById()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetSelfOrderingTestKitTypesById);
                var requestJson = JsonConvert.SerializeObject(new UserIdOnlyParams()
                {
                    UserId = AdminSettings.User.UserId
                });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<TestKitTypeModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetSelfOrderingTestKitTypesById error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }
        
        /// <summary>
        /// Loads the vendors assigned to the signed-in user. An empty reply body gives null.
        /// </summary>
        public async Task<List<VendorModel>> GetAssignedVendorAsync()
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetAssignedVendor);
                var requestJson = JsonConvert.SerializeObject(new UserIdOnlyParams()
                {
                    UserId = AdminSettings.User.UserId
                });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    if (!String.IsNullOrEmpty(result.Response))
                        return JsonConvert.DeserializeObject<List<VendorModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetAssignedVendorAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Places an order from EmployeeOrderModel and returns the server's
        /// EmployeeOrderResponseModel, or null on failure.
        /// </summary>
        public async Task<EmployeeOrderResponseModel> PlaceEmployeeOrderAsync(EmployeeOrderModel employeeOrderModel)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.PlaceEmployeeOrder);
                var requestJson = JsonConvert.SerializeObject(employeeOrderModel);
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    var serverMessage = JsonConvert.DeserializeObject(result.Response).ToString();
                    // The model is read straight from the raw reply using the shared settings.
                    return JsonConvert.DeserializeObject<EmployeeOrderResponseModel>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("PlaceEmployeeOrderAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads all order types with a GET request under the bearer token.
        /// </summary>
        public async Task<List<OrderTypeModel>> GetAllOrderTypesAsync()
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetAllOrderTypes);
                
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<OrderTypeModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetAllOrderTypesAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Lists the consents for an unencrypted user name. The call uses AuthTokenType.ObraVoBasic
        /// yet still reacts to a 401 through GetRefreshToken, and the retry keeps
        /// AuthTokenType.ObraVoBasic.
        /// </summary>
        public async Task<List<RegistrationConsentModel>> GetConsentDetailsAsync(string username)
        {

            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetConsentList);
                var requestJson = JsonConvert.SerializeObject(new ConsentParams { UserName = username });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                // When AdminSettings.User is null, GetRefreshToken returns false at once and the
                // first 401 result stands.
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<List<RegistrationConsentModel>>(result.Response, _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetConsentDetails error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Loads the consent client settings for the encrypted user name. It uses
        /// AuthTokenType.ObraVoBasic with the same 401 refresh step as GetConsentDetailsAsync.
        /// </summary>
        public async Task<UserConsentSettingsModel> GetConsentClientSettingsAsync(string username)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.GetFormatClientSettings);
                var requestJson = JsonConvert.SerializeObject(new ConsentParams { UserName = UtilityHelper.EncryptString(AdminSettings.SecretKey, username) });
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                    }
                }
                if (result.Successful)
                {
                    // The body is parsed twice. The first untyped parse turns a quoted JSON string
                    // into its inner text, or an object into its JSON text, and the second reads
                    // that text into UserConsentSettingsModel. Example: a body holding {"A":1} as
                    // a string yields that text and then the model.
                    var serverMessage = JsonConvert.DeserializeObject(result.Response);
                    return JsonConvert.DeserializeObject<UserConsentSettingsModel>(serverMessage.ToString(), _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetClientFormatSettings error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Sends the consent e-mail using UserDetailsParams built from RegisterUser plus the
        /// caller's consent values. Nothing is encrypted, and true means a "success" reply.
        /// </summary>
        public async Task<bool> SendConsentEmailV2Async(RegisterUser registerUser, List<ConsentUpdateModel> consentVariables)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.SendConsentEmailV2);

                var userDetails = new UserDetailsParams()
                {
                    IsMFA = registerUser.IsMFA,
                    PreferedLanguage = registerUser.PreferedLanguage,
                    EmployerName = registerUser.EmployerName,
                    Email = registerUser.Email,
                    FullName = registerUser.FullName,
                    UserId = registerUser.UserId,
                    UserName = registerUser.UserName
                };

                var requestJson = JsonConvert.SerializeObject(new SentEmailConsentParams()
                {
                    UserDetails = userDetails,
                    ConsentVariable = consentVariables
                });

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    var serverMessage = DeserializeAPIResponseString(result.Response);
                    return serverMessage.Equals("success", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SendConsentEmailV2Async error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Loads a user's consent details with a GET request, passing both inputs in the query
        /// string, using AuthTokenType.ObraVoBasic.
        /// </summary>
        public async Task<UserConsentDetailsModel> GetUserConsentDetailsAsync(string username, bool isNewConsentFormat)
        {
            try
            {
                var apiRequest = BuildAPIGetRequest(APISettings.GetUserConsentDetails);
                // The name is appended as is and the flag as bool.ToString(). Example: user a.b
                // with true gives ?userName=a.b&isNewconsentFormat=True.
                apiRequest.EndPoint = apiRequest.EndPoint + "?userName=" + username + "&isNewconsentFormat=" + isNewConsentFormat.ToString();
                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, null, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    var serverMessage = JsonConvert.DeserializeObject(result.Response);
                    // Uses the same two-step parse as GetConsentClientSettingsAsync, this time
                    // into UserConsentDetailsModel.
                    return JsonConvert.DeserializeObject<UserConsentDetailsModel>(serverMessage.ToString(), _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetUserConsentDetailsAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Saves a list of consents for a user name using AuthTokenType.ObraVoBasic. The name is
        /// sent as given, and success is judged by the Response field.
        /// </summary>
        public async Task<bool> SaveAllConsentsBasicAsync(List<ConsentUpdateModel> consents, string userName)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.SaveAllConsentsBasicAuth);
                var requestJson = JsonConvert.SerializeObject(new SaveAllConsentsParams() { Consents = consents, UserName = userName });

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBasic, false);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<APISuccessParams>(result.Response, _jsonSerializerSettings).Response.Equals("success", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SaveAllConsentsBasicAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// This is the bearer counterpart of SaveAllConsentsBasicAsync, with the same body and the
        /// same Response check plus the refresh-and-retry step.
        /// </summary>
        public async Task<bool> SaveAllConsentsBearerAsync(List<ConsentUpdateModel> consents, string userName)
        {
            try
            {
                var apiRequest = BuildAPIPOSTRequest(APISettings.SaveAllConsentsBearerAuth);
                var requestJson = JsonConvert.SerializeObject(new SaveAllConsentsParams() { Consents = consents, UserName = userName });

                var apiHandler = new APIHandler();

                var result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                if (result.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (await GetRefreshToken())
                    {
                        //relogin and try API again
                        result = await apiHandler.ExecuteAPIRequest(apiRequest, requestJson, AuthTokenType.ObraVoBearer, false);
                    }
                }
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<APISuccessParams>(result.Response, _jsonSerializerSettings).Response.Equals("success", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SaveAllConsentsBearerAsync error - " + ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }
    }
}
