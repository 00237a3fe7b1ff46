// Stand-in for the app's backend: the user's notifications, and wallet pass files in a plain
// stand-in pass format (a zip file holding pass.json with the pass's fields).
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;
using RenlaVik.Models;
using RenlaVik.Settings;

namespace RenlaVik.Server.Endpoints
{
    /// <summary>
    /// Notifications (new since a time, read status) and the survey, test result and attestation
    /// passes built from the user's data.
    /// </summary>
    public static class Notifications
    {
        /// <summary>
        /// Names the format of the pass files this stand-in writes.
        /// </summary>
        public const string PassFormat = "RenlaVik stand-in pass 1";

        public static void Map(RouteGroupBuilder bearer, ServerState state)
        {
            #region Notifications
            // The user's notifications sent after SendDateTime (all when it is empty), newest
            // first.
            bearer.MapPost(APISettings.GetNotifications, async (HttpContext context) =>
            {
                var body = await Api.Body<GetNotificationsParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                var since = DateTime.TryParse(body.SendDateTime, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var time) ? time : DateTime.MinValue;
                return Api.Json(user.Notifications.Where(n => n.SendDateTime > since).OrderByDescending(n => n.SendDateTime).ToList());
            });

            bearer.MapPost(APISettings.ReadStatusUpdate, async (HttpContext context) =>
            {
                var body = await Api.Body<ReadStatuUpdateParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                var notification = user.Notifications.FirstOrDefault(n => n.EmailLogId == body.EmailLogId);
                if (notification == null)
                {
                    return Results.NotFound();
                }
                notification.IsRead = true;
                return Api.Json(new NotificationReadStatusModel { EmailLogId = notification.EmailLogId, IsRead = true, UnreadCount = user.Notifications.Count(n => !n.IsRead) });
            });
            #endregion

            #region Passes
            // The latest result of the survey type (its notification) on the survey's day.
            bearer.MapPost(APISettings.SurveyPassBook, async (HttpContext context) =>
            {
                var body = await Api.Body<PassBookRequest>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                var kind = (body.SurveyType ?? "").Split(' ')[0];
                var day = DateTime.TryParse(body.SurveyDate, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out var date) ? date.Date : DateTime.UtcNow.Date;
                var survey = user.Notifications.Where(n => n.SurveyType != null && n.SurveyType.StartsWith(kind, StringComparison.OrdinalIgnoreCase) && n.SendDateTime.Date == day)
                    .OrderByDescending(n => n.SendDateTime).FirstOrDefault();
                if (survey == null)
                {
                    return Results.NotFound();
                }
                return Pass("survey", user, body.LangKey, new Dictionary<string, object>
                {
                    ["surveyType"] = body.SurveyType,
                    ["date"] = survey.SendDateTime,
                    ["result"] = survey.SurveyResponse,
                    ["cleared"] = survey.SurveyResponseValue
                });
            });

            bearer.MapPost(APISettings.TestResultPassBook, async (HttpContext context) =>
            {
                var body = await Api.Body<TestingPassRequestParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                var result = user.TestResults.FirstOrDefault(r => r.TestResultID == body.TestResultID);
                if (result == null)
                {
                    return Results.NotFound();
                }
                return Pass("testResult", user, body.LangKey, new Dictionary<string, object>
                {
                    ["testResultId"] = result.TestResultID,
                    ["vendor"] = result.VendorName,
                    ["collected"] = result.SpecimenCollectionTime,
                    ["result"] = result.TestResultCodeName ?? result.ResultStatus
                });
            });

            bearer.MapPost(APISettings.AttestationWalletPass, async (HttpContext context) =>
            {
                var body = await Api.Body<UserIdEmployerIdLangParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                if (user.Attestations.Count == 0)
                {
                    return Results.NotFound();
                }
                var attestation = state.EmployerOf(user).Attestation;
                return Pass("attestation", user, body.LangKey, new Dictionary<string, object>
                {
                    ["submitted"] = user.Attestations.Max(),
                    ["validUntil"] = user.Attestations.Max().AddDays(attestation?.AttestationPeriod ?? 0)
                });
            });
            #endregion
        }

        /// <summary>
        /// A pass file: a zip holding pass.json with the format name, the kind of pass, the
        /// holder and the fields.
        /// </summary>
        private static IResult Pass(string kind, UserRecord user, string language, Dictionary<string, object> fields)
        {
            var pass = new
            {
                format = PassFormat,
                kind,
                language = language ?? "en",
                holder = new { user.UserId, user.UserName, user.FullName, employer = user.Employer },
                fields
            };
            using var file = new MemoryStream();
            using (var zip = new ZipArchive(file, ZipArchiveMode.Create, true))
            {
                using var writer = new StreamWriter(zip.CreateEntry("pass.json").Open(), Encoding.UTF8);
                writer.Write(JsonConvert.SerializeObject(pass, Formatting.Indented));
            }
            // Apple Wallet opens only signed passes that also carry manifest.json and a signature
            // file. This zip holds only pass.json, so Wallet will not accept it even though it is
            // served as application/vnd.apple.pkpass.
            return Results.File(file.ToArray(), "application/vnd.apple.pkpass", kind + ".pkpass");
        }
    }
}
