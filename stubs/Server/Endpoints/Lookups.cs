// Stand-in for the app's backend and its maintenance API: look-up lists, the user's profile,
// the menu, app version and rating settings, the maintenance details and the policy pages.
using System.Net;
using System.Text;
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
                var html = new StringBuilder($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(document.Title)}</title></head><body><h1>{WebUtility.HtmlEncode(document.Title)}</h1>");
                foreach (var paragraph in document.Paragraphs)
                {
                    html.Append($"<p>{WebUtility.HtmlEncode(paragraph)}</p>");
                }
                return Results.Content(html.Append("</body></html>").ToString(), "text/html", Encoding.UTF8);
            });
            #endregion
        }

        private static List<StateModel> StatesOf(ServerState state, string countryCode)
        {
            return state.Lookups.States.Where(s => string.Equals(s.CountryCode, countryCode, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}
