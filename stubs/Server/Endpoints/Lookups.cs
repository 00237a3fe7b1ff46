// Stand-in for the app's backend and its maintenance API: look-up lists, the user's profile,
// the menu, app version and rating settings, the maintenance details, the policy pages and the
// screening survey pages.
using System.Net;
using System.Text;
using Newtonsoft.Json;
using RenlaVik.Models;
using RenlaVik.Settings;

namespace RenlaVik.Server.Endpoints
{
    /// <summary>
    /// Look-up lists, profile, menu and the settings the app reads at start.
    /// </summary>
    public static class Lookups
    {
        public static void Map(RouteGroupBuilder basic, RouteGroupBuilder bearer, RouteGroupBuilder maintenance, RouteGroupBuilder open, ServerState state)
        {
            #region Look-up lists
            basic.MapGet(APISettings.GetPhoneCodesBasicAuth, () => Api.Json(state.Lookups.Countries));
            basic.MapGet(APISettings.GetCountriesBasicAuth, () => Api.Json(state.Lookups.Countries));
            basic.MapPost(APISettings.GetStatesBasicAuth, async (HttpRequest request) =>
            {
                var body = await Api.Body<StateParams>(request);
                return Api.Json(StatesOf(state, body.CountryCode));
            });
            bearer.MapGet(APISettings.GetStates, (string countryCode) => Api.Json(StatesOf(state, countryCode)));
            bearer.MapGet(APISettings.GetTimezonesBearerAuth, () => Api.Json(state.Lookups.TimeZones));
            #endregion

            #region Settings read at start
            basic.MapGet(APISettings.GetAppVersionAndUpdateStatus, () => Api.Json(state.Settings.AppVersion));
            basic.MapGet(APISettings.MobileAppRatingStatusBasicAuth, () => Api.Json(state.Settings.AppRating));
            maintenance.MapGet(APISettings.MaintenanceDetailsInfo, () => Api.Json(state.Settings.Maintenance));
            #endregion

            #region Profile
            bearer.MapPost(APISettings.GetUserProfile, async (HttpContext context) =>
            {
                var body = await Api.Body<GetMenuItemsParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                return Api.Json(new UserProfileModel
                {
                    UserId = user.UserId,
                    CountryCode = user.CountryCode,
                    StateCode = user.StateCode,
                    PreferedLanguage = user.PreferedLanguage,
                    PreferredContactDB = user.AltPhone,
                    PreferredEmail = user.AltEmail,
                    SmsOptIn = user.SmsOptIn,
                    TimezoneId = user.TimezoneId == 0 ? null : user.TimezoneId.ToString()
                });
            });

            bearer.MapPost(APISettings.SaveUserProfile, async (HttpContext context) =>
            {
                var body = await Api.Body<UserProfileModel>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                user.CountryCode = body.CountryCode ?? user.CountryCode;
                user.StateCode = body.StateCode ?? user.StateCode;
                user.PreferedLanguage = body.PreferedLanguage ?? user.PreferedLanguage;
                user.AltPhone = body.PreferredContactDB ?? body.PreferredContact ?? user.AltPhone;
                user.AltEmail = body.PreferredEmail ?? user.AltEmail;
                user.SmsOptIn = body.SmsOptIn;
                user.TimezoneId = int.TryParse(body.TimezoneId, out var timezoneId) ? timezoneId : user.TimezoneId;
                return Api.Json(true);
            });

            // Whether the employer offers text messages, so the SMS option is shown.
            bearer.MapForUser(state, APISettings.GetErSms, user => state.EmployerOf(user).SmsEnabled);
            #endregion

            #region Employer, menu and help
            bearer.MapForUser(state, APISettings.GetMenuItems, user => state.EmployerOf(user).MenuItems);

            // Sets which survey buttons the user has from the employer's screening tiles.
            bearer.MapPost(APISettings.UpdateSurveyButtons, async (HttpContext context) =>
            {
                var body = await Api.Body<GetMenuItemsParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                var tiles = state.EmployerOf(user).MenuItems.Select(t => t.Title).ToList();
                var daily = tiles.Contains("Daily Screening");
                var risk = tiles.Contains("Risk Stratification");
                var rtw = tiles.Contains("Return To Work");
                if (user.Daily == daily && user.Risk == risk && user.RTW == rtw)
                {
                    return Api.Json("no change");
                }
                user.Daily = daily;
                user.Risk = risk;
                user.RTW = rtw;
                return Api.Json("success");
            });

            bearer.MapPost(APISettings.GetHelpConfigurationByEmployer, async (HttpContext context) =>
            {
                var body = await Api.Body<GetHelpConfigParams>(context.Request);
                var employer = state.Employers.FirstOrDefault(e => e.EmployerId.ToString() == body.EmployerId) ?? state.EmployerOf(Api.CurrentUser(context));
                var help = employer.HelpConfig ?? new HelpConfigModel();
                help.EmployerId = employer.EmployerId.ToString();
                help.EmployerName = employer.Name;
                return Api.Json(help);
            });

            // A GET that may carry {UserId} as its body; without one the signed-in user counts.
            bearer.MapGet(APISettings.GetEmployersBearerAuth, async (HttpContext context) =>
            {
                var body = await Api.Body<UserIdOnlyParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                var employer = state.EmployerOf(user);
                return Api.Json(new EmployerModel
                {
                    ID = employer.EmployerId,
                    EmployerId = employer.EmployerId,
                    Name = employer.Name,
                    CountryId = employer.CountryId,
                    CountryName = employer.CountryName,
                    EmployerGroupId = employer.EmployerGroupId,
                    IsActive = employer.IsActive,
                    SSOEmployer = employer.SSOEmployer,
                    VendorIDs = employer.VendorIDs,
                    UserId = user.UserId
                });
            });
            #endregion

            #region Policy and help pages
            // AdminSettings' About, privacy, addendum and help links: HTML pages, and PDF files
            // for the names ending in .pdf.
            open.MapGet("/docs/{name}", (string name) =>
            {
                if (!state.Documents.TryGetValue(name, out var document))
                {
                    return Results.NotFound();
                }
                if (name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    return Results.File(Pdf.FromText(document.Title, document.Paragraphs), "application/pdf", name);
                }
                return Html(document.Title, document.Paragraphs.Select(p => $"<p>{WebUtility.HtmlEncode(p)}</p>"));
            });
            #endregion

            #region Screening survey pages
            // The survey of a screening tile (seed.json's tile addresses), for the user that the
            // app's encrypted mobiledata names; its links are the call-backs the app's survey web
            // view takes: the pass image, a print, and the voice sample of this survey.
            open.MapGet("/survey/{type}", (string type, string mobiledata) =>
            {
                var data = Cipher.Decrypt(mobiledata);
                var survey = data == null ? null : JsonConvert.DeserializeObject<UserSurveyModel>(data);
                var user = state.FindUserById(survey?.userId);
                var tile = user == null ? null : state.EmployerOf(user).MenuItems.FirstOrDefault(t => t.Url.EndsWith("/survey/" + type));
                if (tile == null)
                {
                    return Html("Survey not available", new[] { "<p>This survey could not be opened for you.</p>" }, 400);
                }
                return Html(tile.Title, new[]
                {
                    $"<p>{WebUtility.HtmlEncode(survey.fullName)}</p>",
                    $"<p><a href=\"data:image/png;base64,{BlankPng}\">My pass</a></p>",
                    $"<p><a href=\"data:print/png;base64,{BlankPng}\">Print</a></p>",
                    $"<p><a href=\"Inference:voice?surveyId={state.NextId()}\">Record a voice sample</a></p>"
                });
            });
            #endregion
        }

        /// <summary>
        /// The pass image of the survey pages: a blank placeholder (1 x 1 PNG).
        /// </summary>
        private const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAQAAAC1HAwCAAAAC0lEQVR42mNkYAAAAAYAAjCB0C8AAAAASUVORK5CYII=";

        /// <summary>
        /// An HTML page: the title as its heading, then the body's parts.
        /// </summary>
        private static IResult Html(string title, IEnumerable<string> body, int statusCode = 200)
        {
            var encoded = WebUtility.HtmlEncode(title);
            var html = $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{encoded}</title></head><body><h1>{encoded}</h1>{string.Concat(body)}</body></html>";
            return Results.Content(html, "text/html", Encoding.UTF8, statusCode);
        }

        private static List<StateModel> StatesOf(ServerState state, string countryCode)
        {
            return state.Lookups.States.Where(s => string.Equals(s.CountryCode, countryCode, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}
