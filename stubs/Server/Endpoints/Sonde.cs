// Stand-in for the Sonde voice API (plain: its score is worked out from the uploaded recording's
// level and length), the Lambda API's SondeDetail, and the backend's own Sonde calls.
using Microsoft.IdentityModel.Tokens;
using RenlaVik.Models;
using RenlaVik.Models.Sonde;
using RenlaVik.Settings;

namespace RenlaVik.Server.Endpoints
{
    /// <summary>
    /// The Sonde API under /sonde (token, users, upload URLs, the upload, scores), SondeDetail
    /// under the Lambda base path, and the backend's records of Sonde users and files.
    /// </summary>
    public static class Sonde
    {
        public static void Map(RouteGroupBuilder sonde, RouteGroupBuilder lambda, RouteGroupBuilder bearer, ServerState state)
        {
            #region Sonde API
            var tokens = new HashSet<string>();

            // Client credentials with the app's Sonde Basic token.
            sonde.MapPost(SondeAPISettings.TokenAPI, async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (request.Headers.Authorization.ToString() != Api.SondeBasicHeader)
                {
                    return Results.StatusCode(401);
                }
                if (form["grant_type"] != "client_credentials")
                {
                    return Api.Json(new { error = "unsupported_grant_type" }, 400);
                }
                var token = NewId();
                tokens.Add(token);
                return Api.Json(new { access_token = token, expires_in = 3600, token_type = "Bearer" });
            });

            sonde.MapPost(SondeAPISettings.UsersAPI, async (HttpRequest request) =>
            {
                var body = await Api.Body<SondeUserRegistrationParams>(request);
                var identifier = "sonde-" + NewId();
                state.SondeUsers[identifier] = body;
                return Api.Json(new SondeUserModel { RequestId = NewId(), UserIdentifier = identifier });
            });

            // Answers an upload URL on this server for a registered user's recording.
            sonde.MapPost(SondeAPISettings.FilesAPI, async (HttpRequest request) =>
            {
                var body = await Api.Body<SondeAudioParams>(request);
                if (body.userIdentifier == null || !state.SondeUsers.ContainsKey(body.userIdentifier))
                {
                    return Results.NotFound();
                }
                var filePath = $"{body.userIdentifier}/{NewId()}.{body.fileType ?? "wav"}";
                state.SondeRecordings[filePath] = null;
                return Api.Json(new SondeAudioDetailModel
                {
                    RequestId = NewId(),
                    FilePath = filePath,
                    SignedURL = $"{request.Scheme}://{request.Host}{StandInServer.SondePath}/storage/{filePath}"
                });
            });

            // The PUT of the recording to the upload URL: a WAV file, kept under its file path.
            sonde.MapPut("/storage/{**filePath}", async (HttpRequest request, string filePath) =>
            {
                if (!state.SondeRecordings.ContainsKey(filePath))
                {
                    return Results.NotFound();
                }
                using var content = new MemoryStream();
                await request.Body.CopyToAsync(content);
                if (Wave.Read(content.ToArray()) == null)
                {
                    return Results.BadRequest("Not a PCM WAV file");
                }
                state.SondeRecordings[filePath] = content.ToArray();
                return Results.Ok();
            });

            sonde.MapPost(SondeAPISettings.ScoresAPI, async (HttpRequest request) =>
            {
                var body = await Api.Body<SondeMeasureScoreParams>(request);
                if (body.filePath == null || !state.SondeRecordings.TryGetValue(body.filePath, out var recording) || recording == null)
                {
                    return Results.NotFound();
                }
                return Api.Json(new SondeScoreModel { RequestId = NewId(), MeasureId = NewId(), ScoreId = NewId(), Name = body.measureName, Score = Wave.Score(recording) });
            });
            #endregion

            #region Lambda API
            lambda.MapPost(APISettings.SondeDetail, async (HttpContext context) =>
            {
                var body = await Api.Body<UserIdOnlyParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                return user.SondeUser == null ? Results.NotFound() : Api.Json(user.SondeUser);
            });

            // The user's Sonde details as form fields and the recording as the part "file": the
            // details are kept (with a Sonde user made for a new one) and the recording scored and
            // kept with the user's Sonde files. The reply is the bare text true.
            lambda.MapPut(APISettings.SondeDetail, async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                var file = form.Files["file"];
                var user = state.FindUserById(form["UserID"].ToString()) ?? Api.CurrentUser(context);
                if (file == null)
                {
                    return Results.BadRequest("No recording");
                }
                using var content = new MemoryStream();
                await file.CopyToAsync(content);
                if (Wave.Read(content.ToArray()) == null)
                {
                    return Results.BadRequest("Not a PCM WAV file");
                }
                var identifier = user.SondeUser?.UserIdentifier ?? "sonde-" + NewId();
                state.SondeUsers[identifier] = new SondeUserRegistrationParams { gender = form["Gender"], yearOfBirth = form["YearOfBirth"], language = form["Language"] };
                user.SondeUser = new SondeUserDetailsModel
                {
                    UserID = long.Parse(user.UserId),
                    Gender = form["Gender"],
                    Language = form["Language"],
                    YearOfBirth = int.TryParse(form["YearOfBirth"], out var year) ? year : 0,
                    UserIdentifier = identifier,
                    CreatedBy = long.TryParse(form["RequestorID"], out var requestor) ? requestor : long.Parse(user.UserId)
                };
                var filePath = $"{identifier}/{NewId()}.wav";
                state.SondeRecordings[filePath] = content.ToArray();
                user.SondeFiles.Add(new SaveSondeFileParams
                {
                    CreatedBy = user.SondeUser.CreatedBy,
                    SurveyID = long.TryParse(form["SurveyID"], out var survey) ? survey : 0,
                    Score = Wave.Score(content.ToArray()),
                    PreferredLanguage = user.SondeUser.Language,
                    S3FilePath = filePath
                });
                return Results.Text("true");
            });
            #endregion

            #region Backend records
            bearer.MapPost(APISettings.SaveSondeUserDetail, async (HttpContext context) =>
            {
                var body = await Api.Body<SondeUserDetailsModel>(context.Request);
                var user = state.FindUserById(body.UserID) ?? Api.CurrentUser(context);
                user.SondeUser = body;
                return Api.Json(true);
            });

            bearer.MapPost(APISettings.GetUserAvailableSonde, async (HttpContext context) =>
            {
                var body = await Api.Body<UserIdOnlyParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                return user.SondeUser == null ? Results.NotFound() : Api.Json(user.SondeUser);
            });

            bearer.MapPost(APISettings.SaveSondeFile, async (HttpContext context) =>
            {
                var body = await Api.Body<SaveSondeFileParams>(context.Request);
                var user = state.FindUserById(body.CreatedBy) ?? Api.CurrentUser(context);
                user.SondeFiles.Add(body);
                return Api.Json(true);
            });
            #endregion
        }

        private static string NewId()
        {
            return Base64UrlEncoder.Encode(Guid.NewGuid().ToByteArray());
        }
    }

    /// <summary>
    /// Reads PCM WAV files, and scores a recording from its level and length.
    /// </summary>
    public static class Wave
    {
        /// <summary>
        /// The samples (-1..1, all channels) and the length in seconds; null when the bytes are
        /// not an 8- or 16-bit PCM WAV file.
        /// </summary>
        public static (double[] Samples, double Seconds)? Read(byte[] file)
        {
            if (file.Length < 12 || System.Text.Encoding.ASCII.GetString(file, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(file, 8, 4) != "WAVE")
            {
                return null;
            }
            int channels = 0, sampleRate = 0, bits = 0;
            for (var position = 12; position + 8 <= file.Length;)
            {
                var id = System.Text.Encoding.ASCII.GetString(file, position, 4);
                var size = BitConverter.ToInt32(file, position + 4);
                var start = position + 8;
                if (id == "fmt " && size >= 16 && BitConverter.ToInt16(file, start) == 1)
                {
                    channels = BitConverter.ToInt16(file, start + 2);
                    sampleRate = BitConverter.ToInt32(file, start + 4);
                    bits = BitConverter.ToInt16(file, start + 14);
                }
                else if (id == "data" && channels > 0 && sampleRate > 0 && (bits == 8 || bits == 16))
                {
                    var length = Math.Min(size, file.Length - start);
                    var samples = bits == 16
                        ? Enumerable.Range(0, length / 2).Select(i => BitConverter.ToInt16(file, start + 2 * i) / 32768.0).ToArray()
                        : Enumerable.Range(0, length).Select(i => (file[start + i] - 128) / 128.0).ToArray();
                    return (samples, (double)samples.Length / channels / sampleRate);
                }
                position = start + size + (size % 2);
            }
            return null;
        }

        /// <summary>
        /// 0..100: up to 60 for the loudness (RMS level, full marks at 0.1) and up to 40 for the
        /// length (full marks at 30 seconds).
        /// </summary>
        public static int Score(byte[] file)
        {
            var wave = Read(file);
            if (wave == null)
            {
                return 0;
            }
            var samples = wave.Value.Samples;
            var rms = samples.Length == 0 ? 0 : Math.Sqrt(samples.Sum(s => s * s) / samples.Length);
            return (int)Math.Round(60 * Math.Min(rms / 0.1, 1) + 40 * Math.Min(wave.Value.Seconds / 30, 1));
        }
    }
}
