// Stand-in for the app's backend: testing (results and their documents, test kit registration,
// the details a kit is registered with and their look-up lists).
using Newtonsoft.Json.Linq;
using RenlaVik.Models;
using RenlaVik.Settings;

namespace RenlaVik.Server.Endpoints
{
    /// <summary>
    /// Test results (paged) and their PDF, registering a new test kit (a new testing key each
    /// time) with the user's demographic details, and the lists those details are picked from.
    /// </summary>
    public static class Testing
    {
        public static void Map(RouteGroupBuilder basic, RouteGroupBuilder bearer, ServerState state)
        {
            #region Results
            // Newest first; Offset is the number of results to skip, Limit the page size.
            bearer.MapPost(APISettings.GetTestingResultsV2, async (HttpContext context) =>
            {
                var body = await Api.Body<TestingResultsParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? state.FindUser(body.UserName) ?? Api.CurrentUser(context);
                var results = user.TestResults.OrderByDescending(r => r.ResultReceivedDate).ToList();
                results.ForEach(r => r.TotalCount = results.Count);
                return Api.Json(Page(results, body.Offset, body.Limit));
            });

            // The result's document: a PDF made from the result, as a base64 JSON string.
            bearer.MapPost(APISettings.GetTestingResultDocumentDownload, async (HttpContext context) =>
            {
                var body = await Api.Body<TestingResulstDownloadParams>(context.Request);
                var user = state.FindUserById(body.UserID) ?? state.FindUser(body.UserName) ?? Api.CurrentUser(context);
                var result = user.TestResults.FirstOrDefault(r => r.TestResultID == body.TestResultID);
                if (result == null)
                {
                    return Results.NotFound();
                }
                var pdf = Pdf.FromText("Test result " + result.TestResultID, new[]
                {
                    $"Name: {user.FullName}",
                    $"Employer: {user.Employer}",
                    $"Laboratory: {result.VendorName}",
                    $"Test kit: {result.TestKitTypeName} ({result.VendorTestKitIdentifier})",
                    $"Specimen: {result.SpecimenType}, collected {result.SpecimenCollectionTime:MM/dd/yyyy HH:mm}",
                    $"Result received: {result.ResultReceivedDate:MM/dd/yyyy HH:mm}",
                    $"Result: {result.TestResultCodeName ?? result.ResultStatus}"
                });
                return Api.Json(Convert.ToBase64String(pdf));
            });

            // Whether the user agreed to the testing package (accepted the testing consent).
            bearer.MapPost(APISettings.EmployeePackageAgreement, async (HttpContext context) =>
            {
                var body = await Api.Body<EmployeePackageAgreementParams>(context.Request);
                var user = state.FindUser(body.UserName) ?? Api.CurrentUser(context);
                var consent = state.EmployerOf(user).Consents.FirstOrDefault(c => c.ConsentTypeId == Registration.TestingConsent);
                return Api.Json(consent != null && user.ConsentStatuses.TryGetValue(consent.ConsentId, out var status) && status == "Accept");
            });
            #endregion

            #region Demographic details
            // E-mail and phone go encrypted, as the app decrypts them.
            basic.MapPost(APISettings.GetTestingDemographicInfoByUserNameBasicAuth, async (HttpRequest request) =>
            {
                var body = await Api.Body<TestingDemographicParams>(request);
                var user = state.FindUser(body.UserName);
                if (user == null)
                {
                    return Results.NotFound();
                }
                var reply = JObject.FromObject(DemographicOf(user)).ToObject<UserTestingDemographicInfoModel>();
                reply.Email = Cipher.Encrypt(reply.Email);
                reply.Phone = Cipher.Encrypt(reply.Phone);
                return Api.Json(reply);
            });

            bearer.MapPost(APISettings.GetTestingDemographicInfoBuUserIdBearerAuth, async (HttpContext context) =>
            {
                var body = await Api.Body<UserIdOnlyParams>(context.Request);
                return Api.Json(DemographicOf(state.FindUserById(body.UserId) ?? Api.CurrentUser(context)));
            });

            // The user name, e-mail and phone come encrypted.
            basic.MapPost(APISettings.AddDemographicDetailsBasicAuth, async (HttpRequest request) =>
            {
                var body = await Api.Body<SaveUserDemographicParams>(request);
                var user = state.FindUser(body.UserName);
                if (user == null)
                {
                    return Api.Response("User not found");
                }
                body.UserName = null;
                body.Email = Cipher.Plain(body.Email);
                body.Phone = Cipher.Plain(body.Phone);
                user.Demographic = body;
                return Api.Response("success");
            });

            basic.MapGet(APISettings.GetGenderBasicAuth, () => Api.Json(state.Lookups.Genders));
            basic.MapGet(APISettings.GetRaceBasicAuth, () => Api.Json(state.Lookups.Races));
            basic.MapGet(APISettings.GetEthnicityBasicAuth, () => Api.Json(state.Lookups.Ethnicities));
            basic.MapPost(APISettings.GetCitiesBasicAuth, async (HttpRequest request) =>
            {
                var body = await Api.Body<CityParams>(request);
                return Api.Json(state.Lookups.Cities.Where(c => string.Equals(c.StateCode, body.StateCode, StringComparison.OrdinalIgnoreCase)).ToList());
            });
            basic.MapPost(APISettings.GetCountiesBasicAuth, async (HttpRequest request) =>
            {
                var body = await Api.Body<CityParams>(request);
                return Api.Json(state.Lookups.Counties.Where(c => string.Equals(c.StateCode, body.StateCode, StringComparison.OrdinalIgnoreCase)).ToList());
            });
            #endregion

            #region Test kits
            // Registers a kit under a new testing key, keeps the details for the next kit and
            // e-mails the key.
            bearer.MapPost(APISettings.AddNewTestBearerAuth, async (HttpContext context) =>
            {
                var body = await Api.Body<AddTestingParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                string key;
                do
                {
                    key = "TK-" + Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(4));
                }
                while (state.Users.Any(u => u.Tests.Any(t => t.TestingKey == key)));
                var test = new AddedTestModel
                {
                    TestingKey = key,
                    FirstName = body.FirstName,
                    MiddleName = body.MiddleName,
                    LastName = body.LastName,
                    Email = body.Email,
                    GenderName = state.Lookups.Genders.FirstOrDefault(g => g.GenderCode == body.Gender)?.GenderName,
                    RaceName = state.Lookups.Races.FirstOrDefault(r => r.RaceCode == body.Race)?.RaceName,
                    EthnicityName = state.Lookups.Ethnicities.FirstOrDefault(e => e.EthnicityCode == body.Ethnicity)?.EthnicityName,
                    EmailNotificationStatus = !string.IsNullOrEmpty(body.Email)
                };
                user.Tests.Insert(0, test);
                user.Demographic = new UserTestingDemographicInfoModel
                {
                    FirstName = body.FirstName,
                    MiddleName = body.MiddleName,
                    LastName = body.LastName,
                    Dob = DateTime.TryParseExact(body.DOB, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dob) ? dob : user.DOB,
                    Gender = body.Gender,
                    Race = body.Race,
                    Ethnicity = body.Ethnicity,
                    Email = body.Email,
                    Phone = body.Phone,
                    Address = body.Address,
                    City = body.City,
                    County = body.County,
                    State = body.State,
                    ZipCode = body.ZipCode,
                    CountryCode = body.CountryCode,
                    TimezoneId = body.TimezoneId ?? 0
                };
                if (test.EmailNotificationStatus)
                {
                    state.SendEmail(body.Email, "Your testing key", $"Hello {body.FirstName},\nyour test kit is registered. Your testing reference key is {key}.");
                }
                return Api.Json(test);
            });

            bearer.MapPost(APISettings.GetTestingListBearerAuth, async (HttpContext context) =>
            {
                var body = await Api.Body<TestingListParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                return Api.Json(Page(user.Tests, body.Offset, body.Limit));
            });

            // The testing vendors of the user's employer.
            basic.MapPost(APISettings.GetVendorBasicAuth, async (HttpRequest request) =>
            {
                var body = await Api.Body<VerifyUserNameParams>(request);
                var user = state.FindUser(body.UserName);
                if (user == null)
                {
                    return Results.NotFound();
                }
                var ids = (state.EmployerOf(user).VendorIDs ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                return Api.Json(state.Lookups.Vendors.Where(v => ids.Contains(v.VendorID.ToString()))
                    .Select(v => new VendorModel { VendorID = v.VendorID, VendorName = v.VendorName, UserID = long.Parse(user.UserId), UserName = user.UserName }).ToList());
            });

            // The accounts (one per employer) held under the user's e-mail address.
            bearer.MapPost(APISettings.CheckObraVoUserByIdV2, async (HttpContext context) =>
            {
                var body = await Api.Body<ObravoUserParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                return Api.Json(state.Users.Where(u => u == user || (!string.IsNullOrEmpty(u.Email) && string.Equals(u.Email, user.Email, StringComparison.OrdinalIgnoreCase)))
                    .Select(u => new ObravoUserModel { EmpId = long.Parse(u.EmployerId), EmployerName = u.Employer, UserId = u.UserId, UserName = u.UserName }).ToList());
            });
            #endregion
        }

        /// <summary>
        /// The page of items after offset items, at most limit long (all when limit is not a
        /// number).
        /// </summary>
        public static List<T> Page<T>(List<T> items, string offset, string limit)
        {
            var skip = int.TryParse(offset, out var o) ? Math.Max(o, 0) : 0;
            var take = int.TryParse(limit, out var l) && l > 0 ? l : int.MaxValue;
            return items.Skip(skip).Take(take).ToList();
        }

        /// <summary>
        /// The details kept for the user's test kits, or the user's own details when none are.
        /// </summary>
        private static UserTestingDemographicInfoModel DemographicOf(UserRecord user)
        {
            return user.Demographic ?? new UserTestingDemographicInfoModel
            {
                FirstName = user.FirstName,
                LastName = user.LastName,
                Dob = user.DOB,
                Gender = user.Gender,
                Email = user.AltEmail ?? user.Email,
                Phone = user.AltPhone ?? user.Phone,
                CountryCode = user.CountryCode,
                State = user.StateCode,
                TimezoneId = user.TimezoneId
            };
        }
    }
}
