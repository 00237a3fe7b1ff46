/*
 * Fetches maintenance details with one GET request and copies selected values into
 * PreferencesHelper for the rest of the app. GetMaintenanceDetails builds the request with
 * BuildAPIGetRequest and sends it through APIHandler using the maintenance basic token type. On
 * success it deserializes the JSON body, stores the API timeout, the per-language assistance
 * messages and the server status URL, then returns the model. Exceptions are logged and reported
 * to App Center Crashes.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Threading.Tasks;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.Generic;
using RenlaVik.Settings;
using Microsoft.AppCenter.Crashes;

namespace RenlaVik.API
{    
    public class MaintenanceAPIConnector
    {        
        /// <summary>
        /// Unknown JSON members are skipped, and null values leave model properties at their
        /// defaults instead of failing deserialization.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        private const int _retryCount = 1;

        #region Request Builders

        private APIRequest BuildAPIGetRequest(string path)
        {
            return new APIRequest
            {
                EndPoint = APISettings.MAINTENANCE_LAMBDA_BASE_URL + path,
                Method = Method.GET,
                ContentType = "application/json"
            };
        }

        #endregion
        
        public async Task<MaintenanceDetailsModel> GetMaintenanceDetails()
        {
            try
            {
                var request = BuildAPIGetRequest(APISettings.MaintenanceDetailsInfo);
                // A fixed 5000 ms timeout, separate from the APITimeOutMilliSeconds value this
                // call itself sets.
                request.Timeout = 5000;

                var apiHandler = new APIHandler();
                var response = await apiHandler.ExecuteAPIRequest(request, null, AuthTokenType.MaintenanceBasic, true);
                if (response.Successful)
                {
                    MaintenanceDetailsModel maintenanceModel = JsonConvert.DeserializeObject<MaintenanceDetailsModel>(response.Response, _jsonSerializerSettings);

                    // The server gives seconds and the preference holds milliseconds, so 30
                    // becomes 30000.
                    PreferencesHelper.APITimeOutMilliSeconds = maintenanceModel.MobAppAPITimeOutSeconds * 1000;

                    // Literal backslash-n pairs in the text become real blank lines, and an empty
                    // or missing message is stored as null.
                    PreferencesHelper.MaintenanceAssistanceMessageEN = string.IsNullOrEmpty(maintenanceModel.MaintenanceAssistanceMessage_EN) ? null : maintenanceModel.MaintenanceAssistanceMessage_EN.Replace("\\n\\n", "\n\n");
                    PreferencesHelper.MaintenanceAssistanceMessageES = string.IsNullOrEmpty(maintenanceModel.MaintenanceAssistanceMessage_ES) ? null : maintenanceModel.MaintenanceAssistanceMessage_ES.Replace("\\n\\n", "\n\n");
                    PreferencesHelper.MaintenanceAssistanceMessageFR = string.IsNullOrEmpty(maintenanceModel.MaintenanceAssistanceMessage_FR) ? null : maintenanceModel.MaintenanceAssistanceMessage_FR.Replace("\\n\\n", "\n\n");

                    PreferencesHelper.ServerStatusURL = maintenanceModel.ServerStatusURL;

                    return maintenanceModel;
                }
            }
            catch (Exception ex)
            {
                DebugLogHelper.Log(typeof(MaintenanceAPIConnector).Name, nameof(GetMaintenanceDetails), $"Error : {ex.ToString()}");
                Crashes.TrackError(ex);
            }

            // Reached when the response is unsuccessful or an exception was caught.
            return null;
        }
    }
}
