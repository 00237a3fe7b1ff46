using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using RestSharp;
using RenlaVik.Models;
using RenlaVik.Models.MedicalHistory;
using RenlaVik.Services;
using RenlaVik.Settings;

namespace RenlaVik.Helpers
{
    /// <summary>
    /// Sends the requests the connectors build (APIRequest) over HTTP and hands back the answer as
    /// an APIResponse: the body and status code, and an ErrorMessage when the call failed. Callers
    /// read StatusCode to refresh the token after a 401 (the Lambda gateway: 403).
    /// </summary>
    public class APIHandler
    {
        #region Fields
        private const string JsonContentType = "application/json";
        private const string WaveContentType = "audio/vnd.wave";
        /// <summary>
        /// Part name of each document of a medical history upload.
        /// </summary>
        private const string DocumentsPartName = "Documents";
        /// <summary>
        /// Part name of the recording sent to the Lambda gateway.
        /// </summary>
        private const string LambdaFilePartName = "file";
        #endregion

        #region Requests
        /// <summary>
        /// A JSON request (GET sends no body) to the app's backend or the maintenance API, with the
        /// authorization of authTokenType. isPreLoginRequest is true for the calls made before
        /// sign-in (login details, password check, version check, maintenance); nothing the
        /// callers do asks for other handling of them, so it changes nothing here.
        /// </summary>
        public async Task<APIResponse> ExecuteAPIRequest(APIRequest apiRequest, string postJson, AuthTokenType authTokenType, bool isPreLoginRequest)
        {
            return await ExecuteAsync(apiRequest, () => BuildJsonRequest(apiRequest, postJson, authTokenType));
        }

        /// <summary>
        /// Downloads a file (a wallet pass) with the signed-in user's token: the bytes, or null when
        /// the call failed. After a 401 the token is refreshed and the call made once more.
        /// </summary>
        public async Task<byte[]> ExecuteDownloadRequest(APIRequest apiRequest, string postJson)
        {
            try
            {
                var response = await SendAsync(apiRequest, BuildJsonRequest(apiRequest, postJson, AuthTokenType.ObraVoBearer));
                if (response.StatusCode == HttpStatusCode.Unauthorized && await new APIConnector().GetRefreshToken())
                {
                    response = await SendAsync(apiRequest, BuildJsonRequest(apiRequest, postJson, AuthTokenType.ObraVoBearer));
                }
                if (response.ResponseStatus == ResponseStatus.Completed && IsSuccessStatus(response.StatusCode))
                {
                    return response.RawBytes;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Saves a medical history record as a multipart form with the user's token: one text field
        /// per entry of formData, and each document read from its FilePath as a part named
        /// "Documents" (file name FileName, content type FileType). isPreLoginRequest as in
        /// ExecuteAPIRequest.
        /// </summary>
        public async Task<APIResponse> ExecuteMedicalHistoryDocumentUploadRequest(APIRequest apiRequest, List<MHDocumentModel> documents, Dictionary<string, string> formData, bool isPreLoginRequest)
        {
            return await ExecuteAsync(apiRequest, () =>
            {
                var request = BuildMultipartRequest(apiRequest, formData, AuthTokenType.ObraVoBearer);
                foreach (var document in documents ?? new List<MHDocumentModel>())
                {
                    request.AddFile(DocumentsPartName, File.ReadAllBytes(document.FilePath), document.FileName, document.FileType);
                }
                return request;
            });
        }

        /// <summary>
        /// A JSON request to the Sonde API with its bearer token.
        /// </summary>
        public async Task<APIResponse> ExecuteSondeAPIRequest(APIRequest apiRequest, string postJson)
        {
            return await ExecuteAsync(apiRequest, () => BuildJsonRequest(apiRequest, postJson, AuthTokenType.SondeBearer));
        }

        /// <summary>
        /// Uploads a recording to the signed upload URL the Sonde API gave (the request's
        /// EndPoint): the raw file bytes as audio/vnd.wave, with no authorization of its own.
        /// </summary>
        public async Task<APIResponse> ExecuteSondeUploadNewRequest(APIRequest apiRequest, string filePath)
        {
            return await ExecuteAsync(apiRequest, () =>
            {
                var request = CreateRequest(apiRequest);
                request.AddParameter(apiRequest.ContentType ?? WaveContentType, File.ReadAllBytes(filePath), ParameterType.RequestBody);
                return request;
            });
        }

        /// <summary>
        /// A form-urlencoded request (the Sonde token request), with the authorization of
        /// authTokenType.
        /// </summary>
        public async Task<APIResponse> ExecuteURLEncodedRequest(APIRequest apiRequest, Dictionary<string, string> formData, AuthTokenType authTokenType)
        {
            return await ExecuteAsync(apiRequest, () =>
            {
                var request = CreateRequest(apiRequest);
                AddAuthorization(request, authTokenType);
                AddFormFields(request, formData);
                return request;
            });
        }

        /// <summary>
        /// A request to the Lambda gateway with the signed-in user's token: JSON, or with form
        /// fields or a file a multipart form of the fields plus the file as a part named "file".
        /// </summary>
        public async Task<APIResponse> ExecuteSondeLambdaAPIRequest(APIRequest apiRequest, string postJson, Dictionary<string, string> formData = null, string filePath = null)
        {
            if (formData == null && filePath == null)
            {
                return await ExecuteAsync(apiRequest, () => BuildJsonRequest(apiRequest, postJson, AuthTokenType.ObraVoBearer));
            }

            return await ExecuteAsync(apiRequest, () =>
            {
                var request = BuildMultipartRequest(apiRequest, formData, AuthTokenType.ObraVoBearer);
                if (filePath != null)
                {
                    request.AddFile(LambdaFilePartName, File.ReadAllBytes(filePath), Path.GetFileName(filePath), WaveContentType);
                }
                return request;
            });
        }
        #endregion

        #region Building
        private RestRequest CreateRequest(APIRequest apiRequest)
        {
            return new RestRequest(apiRequest.Method)
            {
                Timeout = apiRequest.Timeout
            };
        }

        private RestRequest BuildJsonRequest(APIRequest apiRequest, string postJson, AuthTokenType authTokenType)
        {
            var request = CreateRequest(apiRequest);
            AddAuthorization(request, authTokenType);
            if (!string.IsNullOrEmpty(postJson))
            {
                request.AddParameter(apiRequest.ContentType ?? JsonContentType, postJson, ParameterType.RequestBody);
            }
            return request;
        }

        private RestRequest BuildMultipartRequest(APIRequest apiRequest, Dictionary<string, string> formData, AuthTokenType authTokenType)
        {
            var request = CreateRequest(apiRequest);
            request.AlwaysMultipartFormData = true;
            AddAuthorization(request, authTokenType);
            AddFormFields(request, formData);
            return request;
        }

        private void AddFormFields(RestRequest request, Dictionary<string, string> formData)
        {
            if (formData == null)
            {
                return;
            }
            foreach (var field in formData)
            {
                request.AddParameter(field.Key, field.Value);
            }
        }

        /// <summary>
        /// The Authorization header of each token type: the app's own credentials (Basic) for the
        /// backend before sign-in and for maintenance, the signed-in user's token (Bearer), and the
        /// Sonde API's Basic and Bearer tokens. No header when there is no token.
        /// </summary>
        private void AddAuthorization(RestRequest request, AuthTokenType authTokenType)
        {
            string authorization = null;
            switch (authTokenType)
            {
                case AuthTokenType.ObraVoBasic:
                case AuthTokenType.MaintenanceBasic:
                    authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(APISettings.BASIC_AUTH_CREDENTIALS));
                    break;
                case AuthTokenType.ObraVoBearer:
                    if (!string.IsNullOrEmpty(AdminSettings.User?.Token))
                    {
                        authorization = "Bearer " + AdminSettings.User.Token;
                    }
                    break;
                case AuthTokenType.SondeBasic:
                    authorization = "Basic " + SondeAPISettings.BASIC_TOKEN;
                    break;
                case AuthTokenType.SondeBearer:
                    if (!string.IsNullOrEmpty(SondeAPISettings.BEARER_TOKEN))
                    {
                        authorization = "Bearer " + SondeAPISettings.BEARER_TOKEN;
                    }
                    break;
            }
            if (authorization != null)
            {
                request.AddHeader("Authorization", authorization);
            }
        }
        #endregion

        #region Sending
        private async Task<IRestResponse> SendAsync(APIRequest apiRequest, RestRequest request)
        {
            var client = new RestClient(apiRequest.EndPoint)
            {
                Timeout = apiRequest.Timeout
            };
            return await client.ExecuteAsync(request);
        }

        /// <summary>
        /// Builds and sends a request. A transport failure, an unexpected status, or a failure to
        /// build the request (e.g. a file that cannot be read) sets ErrorMessage; the status code is
        /// kept either way.
        /// </summary>
        private async Task<APIResponse> ExecuteAsync(APIRequest apiRequest, Func<RestRequest> buildRequest)
        {
            var apiResponse = new APIResponse();
            try
            {
                var response = await SendAsync(apiRequest, buildRequest());
                apiResponse.StatusCode = response.StatusCode;
                apiResponse.Response = response.Content;
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    apiResponse.ErrorMessage = response.ErrorMessage ?? response.ResponseStatus.ToString();
                }
                else if (!IsSuccessStatus(response.StatusCode) && !IsAnswerStatus(response.StatusCode))
                {
                    apiResponse.ErrorMessage = string.IsNullOrEmpty(response.StatusDescription) ? response.StatusCode.ToString() : response.StatusDescription;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                apiResponse.ErrorMessage = ex.Message;
            }
            return apiResponse;
        }

        private static bool IsSuccessStatus(HttpStatusCode statusCode)
        {
            return (int)statusCode >= 200 && (int)statusCode < 300;
        }

        /// <summary>
        /// 400 and 404 come back as answers, not errors: APIConnector.GetRefreshToken reads a
        /// rejected refresh token from a successful result with one of them.
        /// </summary>
        private static bool IsAnswerStatus(HttpStatusCode statusCode)
        {
            return statusCode == HttpStatusCode.BadRequest || statusCode == HttpStatusCode.NotFound;
        }
        #endregion
    }
}
