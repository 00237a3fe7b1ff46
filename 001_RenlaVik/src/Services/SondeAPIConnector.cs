/*
 * Wraps the Sonde API calls: token fetch, user registration, audio detail posting, raw audio
 * upload and score measurement. SondeTokenFetchAsync stores the bearer token and its expiry in
 * static SondeAPISettings fields. Before its request, each of the other four public methods checks
 * that shared state and fetches a new token when it is empty or expired. Every public method
 * builds its own request and APIHandler. Each one logs any exception to the console and App Center
 * Crashes, then returns null or false instead of throwing.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Settings;
using RenlaVik.Models;
using RenlaVik.Models.Sonde;
using RenlaVik.Helpers;
using System.Threading.Tasks;

namespace RenlaVik.Services
{
    public class SondeAPIConnector
    {
        /// <summary>
        /// Shared by all reply deserializations here; nulls and JSON fields with no matching
        /// property are ignored.
        /// </summary>
        readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        /// <summary>
        /// A JSON POST to the Sonde base URL plus the given path.
        /// </summary>
        APIRequest BuildAPIRequest(string path)
        {
            return new APIRequest
            {
                EndPoint = SondeAPISettings.API_BASE_URL + path,
                Method = RestSharp.Method.POST,
                ContentType = "application/json"
            };
        }

        /// <summary>
        /// The argument is used as the whole endpoint, not appended to the base URL, and null
        /// becomes an empty string; the PUT body is typed as audio/vnd.wave.
        /// </summary>
        APIRequest BuildSondeAPIUploadRequest(string path)
        {
            return new APIRequest
            {
                EndPoint = path ?? "",
                Method = RestSharp.Method.PUT,
                ContentType = "audio/vnd.wave"
            };
        }

        /// <summary>
        /// A form-encoded POST, used here only by the token fetch.
        /// </summary>
        APIRequest BuildURLEncodedAPIRequest(string path)
        {
            return new APIRequest
            {
                EndPoint = SondeAPISettings.API_BASE_URL + path,
                Method = RestSharp.Method.POST,
                ContentType = "application/x-www-form-urlencoded"
            };
        }

        /// <summary>
        /// SondeTokenFetchAsync
        /// </summary>
        public async Task<bool> SondeTokenFetchAsync()
        {
            try
            {
                // The grant type and scope come from SondeAPISettings; reflection below flattens
                // them into form fields, skipping any property whose value is null.
                var tokenParams = new SondeTokenParams { grant_type = SondeAPISettings.Grand_Type, scope = SondeAPISettings.Scope };
                var apiRequest = BuildURLEncodedAPIRequest(SondeAPISettings.TokenAPI);
                PropertyInfo[] props = tokenParams.GetType().GetProperties();
                Dictionary<string, string> paramDict = new Dictionary<string, string>();
                foreach (var prop in props)
                {
                    if (prop.GetValue(tokenParams, null) != null)
                    {
                        paramDict.Add(prop.Name, prop.GetValue(tokenParams, null).ToString());
                    }
                }

                var apiHandler = new APIHandler();
                // The token request goes out with the SondeBasic auth kind.
                var result = await apiHandler.ExecuteURLEncodedRequest(apiRequest, paramDict, AuthTokenType.SondeBasic);
                if (result.Successful)
                {
                    var model = JsonConvert.DeserializeObject<SondeTokenModel>(JsonConvert.DeserializeObject(result.Response).ToString(), _jsonSerializerSettings);
                    // Expiry is local now plus ExpiresIn seconds, so ExpiresIn 3600 at 10:00 gives
                    // 11:00. The other methods compare against DateTime.Now, so both sides use
                    // local time.
                    model.ExpiresDate = DateTime.Now.AddSeconds(model.ExpiresIn);
                    // These static values are the state every later call checks; a failed fetch
                    // leaves the previous values untouched.
                    SondeAPISettings.BEARER_TOKEN = model.AccessToken;
                    SondeAPISettings.TokenExpireTime = model.ExpiresDate;
                    return true;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("SondeTokenFetchAsync error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return false;
        }
        /// <summary>
        /// SondeUserRegisterAsync
        /// </summary>
        public async Task<SondeUserModel> SondeUserRegisterAsync(SondeUserRegistrationParams registrationParams)
        {
            try
            {
                var apiRequest = BuildAPIRequest(SondeAPISettings.UsersAPI);
                var requestJson = JsonConvert.SerializeObject(registrationParams);
                APIResponse result = null;
                // A token is fetched first when it is empty or TokenExpireTime <= now, so an
                // expiry of 11:00 checked at 11:00 refetches. If the fetch fails, result stays
                // null; reading Successful then throws, the catch logs it, and the method returns
                // null.
                if (String.IsNullOrEmpty(SondeAPISettings.BEARER_TOKEN) || SondeAPISettings.TokenExpireTime <= DateTime.Now)
                {
                    var isSuccess = await SondeTokenFetchAsync();
                    if (isSuccess)
                    {
                        result = await new APIHandler().ExecuteSondeAPIRequest(apiRequest, requestJson);
                    }
                }
                else
                    result = await new APIHandler().ExecuteSondeAPIRequest(apiRequest, requestJson);
                if (result.Successful)
                {
                    // As elsewhere, a JSON string that wraps JSON is unwrapped and a plain object
                    // is re-emitted before mapping to SondeUserModel.
                    return JsonConvert.DeserializeObject<SondeUserModel>(JsonConvert.DeserializeObject(result.Response).ToString(), _jsonSerializerSettings);
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("SondeUserRegisterAsync error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return null;
        }
        /// <summary>
        /// AudioDetailsUploadAsync
        /// </summary>
        public async Task<SondeAudioDetailModel> AudioDetailsUploadAsync(SondeAudioParams audioParams)
        {
            try
            {
                // Follows the same token check and failure path as SondeUserRegisterAsync, posting
                // the audio parameters to FilesAPI.
                var apiRequest = BuildAPIRequest(SondeAPISettings.FilesAPI);
                var requestJson = JsonConvert.SerializeObject(audioParams);
                APIResponse result = null;
                if (String.IsNullOrEmpty(SondeAPISettings.BEARER_TOKEN) || SondeAPISettings.TokenExpireTime <= DateTime.Now)
                {
                    var isSuccess = await SondeTokenFetchAsync();
                    if (isSuccess)
                    {
                        result = await new APIHandler().ExecuteSondeAPIRequest(apiRequest, requestJson);
                    }
                }
                else
                    result = await new APIHandler().ExecuteSondeAPIRequest(apiRequest, requestJson);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<SondeAudioDetailModel>(JsonConvert.DeserializeObject(result.Response).ToString(), _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AudioDetailsUploadAsync error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return null;
        }
        /// <summary>
        /// AudioUploadAsync
        /// </summary>
        public async Task<bool> AudioUploadAsync(string uploadUrl, string filePath)
        {
            try
            {
                // uploadUrl is the complete target address; the file at filePath is sent only
                // after the same token check.
                var apiRequest = BuildSondeAPIUploadRequest(uploadUrl);
                APIResponse result = null;
                if (String.IsNullOrEmpty(SondeAPISettings.BEARER_TOKEN) || SondeAPISettings.TokenExpireTime <= DateTime.Now)
                {
                    var isSuccess = await SondeTokenFetchAsync();
                    if (isSuccess)
                    {
                        result = await new APIHandler().ExecuteSondeUploadNewRequest(apiRequest, filePath);
                    }
                }
                else
                    result = await new APIHandler().ExecuteSondeUploadNewRequest(apiRequest, filePath);
                // Only the success flag matters here; the response body is ignored.
                if (result.Successful)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AudioUploadAsync error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return false;
        }
        /// <summary>
        /// MeasureScoreAsync
        /// </summary>
        public async Task<SondeScoreModel> MeasureScoreAsync(SondeMeasureScoreParams measureScoreParams)
        {
            try
            {
                // Posts the score parameters to ScoresAPI with the same token renewal and
                // null-on-failure handling as the other calls.
                var apiRequest = BuildAPIRequest(SondeAPISettings.ScoresAPI);
                var requestJson = JsonConvert.SerializeObject(measureScoreParams);
                APIResponse result = null;
                if (String.IsNullOrEmpty(SondeAPISettings.BEARER_TOKEN) || SondeAPISettings.TokenExpireTime <= DateTime.Now)
                {
                    var isSuccess = await SondeTokenFetchAsync();
                    if (isSuccess)
                    {
                        result = await new APIHandler().ExecuteSondeAPIRequest(apiRequest, requestJson);
                    }
                }
                else
                    result = await new APIHandler().ExecuteSondeAPIRequest(apiRequest, requestJson);
                if (result.Successful)
                {
                    return JsonConvert.DeserializeObject<SondeScoreModel>(JsonConvert.DeserializeObject(result.Response).ToString(), _jsonSerializerSettings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("MeasureScoreAsync error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return null;
        }
    }
}
