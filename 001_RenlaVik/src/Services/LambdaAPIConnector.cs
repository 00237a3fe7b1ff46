/*
 * Makes two calls against the Lambda base URL at the SondeDetail path: a POST that reads user
 * details for the current user id, and a PUT that sends upload parameters as a name/value
 * dictionary along with a file path. Both build a fresh request and APIHandler per call. On an
 * HTTP 403, both refresh the token once through APIConnector and retry the same request. Every
 * exception is written to the console and reported to App Center Crashes. Failures map to null or
 * false rather than propagating.
 */
using Newtonsoft.Json;
using System;
using System.Reflection;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using RenlaVik.Settings;
using RenlaVik.Models;
using RenlaVik.Helpers;
using RenlaVik.Models.Sonde;

namespace RenlaVik.Services
{
    public class LambdaAPIConnector
    {
        /// <summary>
        /// Used when deserializing replies: null values and JSON fields with no matching property
        /// are ignored, so extra fields in a reply don't throw.
        /// </summary>
        readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        /// <summary>
        /// Each call returns a new POST request with a JSON body aimed at the Lambda base URL plus
        /// the given path.
        /// </summary>
        APIRequest BuildLambdaAPIRequest(string path)
        {
            return new APIRequest
            {
                EndPoint = APISettings.SONDE_LAMBDA_BASE_URL + path,
                Method = RestSharp.Method.POST,
                ContentType = "application/json"
            };
        }

        /// <summary>
        /// Same as BuildLambdaAPIRequest but with PUT; UploadSondeFileAndDetails uses it on the
        /// same SondeDetail path that the details read uses.
        /// </summary>
        APIRequest BuildLambdaAPIPutRequest(string path)
        {
            return new APIRequest
            {
                EndPoint = APISettings.SONDE_LAMBDA_BASE_URL + path,
                Method = RestSharp.Method.PUT,
                ContentType = "application/json"
            };
        }

        /// <summary>
        /// GetSondeUserDetailsAsync
        /// </summary>
        public async Task<SondeUserDetailsModel> GetSondeUserDetailsAsync()
        {
            try
            {
                var apiRequest = BuildLambdaAPIRequest(APISettings.SondeDetail);
                // The body is only the current user's id; if AdminSettings.User is null, the
                // resulting exception is caught below and the method returns null.
                var userIdOnlyParams = new UserIdOnlyParams() { UserId = AdminSettings.User.UserId };
                var requestJson = JsonConvert.SerializeObject(userIdOnlyParams);
                var apiHandler = new APIHandler();
                var result = await apiHandler.ExecuteSondeLambdaAPIRequest(apiRequest, requestJson);
                // A 403 triggers one token refresh and, only if that succeeds, one retry of the
                // same request; a second 403 is not retried and falls through to the Successful
                // check.
                if (result.StatusCode.Equals(HttpStatusCode.Forbidden))
                {
                    var isTokenAvailable = await new APIConnector().GetRefreshToken();
                    if (isTokenAvailable)
                    {
                        result = await apiHandler.ExecuteSondeLambdaAPIRequest(apiRequest, requestJson);
                    }
                }
                if (result.Successful)
                {
                    // The reply is parsed twice. If it is a JSON string that wraps JSON, the first
                    // pass unwraps it to the inner text. If it is already an object, ToString
                    // re-emits it. Either shape then maps to SondeUserDetailsModel.
                    return JsonConvert.DeserializeObject<SondeUserDetailsModel>(JsonConvert.DeserializeObject(result.Response).ToString(), _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("GetSondeUserDetailsAsync error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Upload Sonde file and details
        /// </summary>
        public async Task<bool> UploadSondeFileAndDetails(SondeFileUploadParams sondeFileUploadParams, string path)
        {
            try
            {
                var apiRequest = BuildLambdaAPIPutRequest(APISettings.SondeDetail);
                // Every public property with a non-null value becomes a name-to-ToString entry;
                // null properties are left out of the request entirely.
                PropertyInfo[] props = sondeFileUploadParams.GetType().GetProperties();
                Dictionary<string, string> paramDict = new Dictionary<string, string>();
                foreach (var prop in props)
                {
                    if (prop.GetValue(sondeFileUploadParams, null) != null)
                    {
                        paramDict.Add(prop.Name, prop.GetValue(sondeFileUploadParams, null).ToString());
                    }
                }
                var apiHandler = new APIHandler();
                var result = await apiHandler.ExecuteSondeLambdaAPIRequest(apiRequest, null, paramDict, path);
                if (result.StatusCode.Equals(HttpStatusCode.Forbidden))
                {
                    var isTokenAvailable = await new APIConnector().GetRefreshToken();
                    if (isTokenAvailable)
                    {
                        result = await apiHandler.ExecuteSondeLambdaAPIRequest(apiRequest, null, paramDict, path);
                    }
                }
                if (result.Successful)
                {
                    // Only a body equal to "true" in any letter case, such as True, counts as
                    // success; any other body returns false, and a null body throws into the
                    // catch.
                    return result.Response.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("UploadSondeFileDetails error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return false;
        }
    }
}
