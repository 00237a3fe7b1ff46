// Stand-in for the app's backend: registration and consents.
using RenlaVik.Models;
using RenlaVik.Models.WorkMatters;
using RenlaVik.Settings;

namespace RenlaVik.Server.Endpoints
{
    /// <summary>
    /// Registration (validation key, password, site key and security answers) and the consents:
    /// the registration consent and the testing consent of the old format, the consent list of
    /// the new one, and the e-mails that confirm them.
    /// </summary>
    public static class Registration
    {
        /// <summary>
        /// ConsentTypeId of the testing and the registration consent.
        /// </summary>
        public const int TestingConsent = 1;
        public const int RegistrationConsent = 2;

        public static void Map(RouteGroupBuilder basic, RouteGroupBuilder bearer, ServerState state)
        {
            #region Registration
            // The key must be the employer's; the legal agreement is recorded with it.
            basic.MapPost(APISettings.ValidateKey, async (HttpRequest request) =>
            {
                var body = await Api.Body<ValidateKey>(request);
                var user = state.FindUser(body.UserName);
                var employer = state.EmployerOf(user);
                if (employer == null || string.IsNullOrWhiteSpace(body.ValidationKey)
                    || !string.Equals(employer.ValidationKey, body.ValidationKey.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return Api.Json("Invalid registration key");
                }
                user.Legal_agreement = body.Legal_agreement;
                return Api.Json("success");
            });

            basic.MapPost(APISettings.AddSigInDetailsV2, async (HttpRequest request) =>
            {
                var body = await Api.Body<AddSigInDetails>(request);
                var user = state.FindUser(body.Users?.UserName);
                var password = Cipher.Plain(body.Users?.Password);
                var answers = body.SecurityQuestionsAndAnswers;
                if (user == null || string.IsNullOrEmpty(password) || answers == null)
                {
                    return Api.Json("Missing details");
                }
                user.SetPassword(password);
                user.SiteKey = Cipher.Plain(body.Users.SiteKey);
                user.ADUser = body.Users.AdUser;
                user.SecurityAnswers = new Dictionary<int, string>
                {
                    [answers.QuestionId3] = ServerState.HashAnswer(answers.Answer3),
                    [answers.QuestionId4] = ServerState.HashAnswer(answers.Answer4),
                    [answers.QuestionId5] = ServerState.HashAnswer(answers.Answer5)
                };
                return Api.Json("success");
            });
            #endregion

            #region Old consent format
            basic.MapPost(APISettings.ConsentDetailsBasicAuth, async (HttpRequest request) =>
            {
                var body = await Api.Body<ConsentDetailsParams>(request);
                var user = state.FindUser(body.UserName);
                var consent = ConsentOfType(state, user, (int)body.ConsentType);
                return consent == null ? Results.NotFound() : Api.Json(consent.ToReply(state.EmployerOf(user).EmployerId, body.PreferredLanguage));
            });

            bearer.MapPost(APISettings.SignConsentBearerToken, async (HttpContext context) =>
            {
                var body = await Api.Body<SignConsentParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                if (state.EmployerOf(user).Consents.All(c => c.ConsentId != body.ConsentId))
                {
                    return Api.Json(false);
                }
                user.ConsentStatuses[body.ConsentId] = "Accept";
                // Signing the registration consent is the user's legal agreement.
                if (ConsentOfType(state, user, RegistrationConsent)?.ConsentId == body.ConsentId)
                {
                    user.Legal_agreement = true;
                }
                return Api.Json(true);
            });

            // The testing consent form; the user name comes encrypted.
            basic.MapPost(APISettings.GetConsentBasicAuth, async (HttpRequest request) =>
            {
                var body = await Api.Body<ConsentRequestParams>(request);
                var consent = ConsentOfType(state, state.FindUser(body.UserName), body.ConsentType);
                if (consent == null)
                {
                    return Results.NotFound();
                }
                return Api.Json(new ConsentDataModel
                {
                    ConsentId = consent.ConsentId.ToString(),
                    ConsentType = consent.ConsentTypeId,
                    ExpiryDate = consent.FormExpirytDate,
                    Template = consent.Template(body.ConsentLanguage)
                });
            });

            basic.MapPost(APISettings.SaveSignedConsentBasicAuth, (HttpRequest request) => SaveSignedConsent(state, request, null));
            bearer.MapPost(APISettings.SaveSignedConsentAuth, async (HttpContext context) =>
            {
                return await SaveSignedConsent(state, context.Request, Api.CurrentUser(context));
            });

            basic.MapPost(APISettings.EmployeesTestingPackageBasicAuth, (HttpRequest request) => TestingPackage(state, request));
            bearer.MapPost(APISettings.EmployeesTestingPackageBearerAuth, (HttpRequest request) => TestingPackage(state, request));

            basic.MapPost(APISettings.ConsentDataAuthorisation, async (HttpRequest request) =>
            {
                var body = await Api.Body<ConsentDataAuthorisation>(request);
                var user = state.FindUserById(body.UserId);
                if (user == null)
                {
                    return Results.NotFound();
                }
                return Api.Json(new { UserId = body.UserId, Employer = body.Employer, Consents = StatusList(state, user) });
            });

            basic.MapPost(APISettings.SendConsentEmailV1, async (HttpRequest request) =>
            {
                var body = await Api.Body<ConsentEmailParams>(request);
                var user = state.FindUser(body.UserName);
                if (user == null)
                {
                    return Results.NotFound();
                }
                SendConsentEmail(state, user.Email, body.FullName ?? user.FullName, StatusList(state, user));
                return Api.Json("success");
            });
            #endregion

            #region New consent format
            basic.MapPost(APISettings.GetFormatClientSettings, async (HttpRequest request) =>
            {
                var body = await Api.Body<ConsentParams>(request);
                var user = state.FindUser(body.UserName);
                if (user == null)
                {
                    return Results.NotFound();
                }
                var registrationConsent = ConsentOfType(state, user, RegistrationConsent);
                return Api.Json(new UserConsentSettingsModel
                {
                    NewConsentFormat = state.EmployerOf(user).NewConsentFormat,
                    RegistrationConsent = registrationConsent != null && Status(user, registrationConsent.ConsentId) == "Accept"
                });
            });

            // The consents the user has neither accepted nor declined.
            basic.MapPost(APISettings.GetConsentList, async (HttpRequest request) =>
            {
                var body = await Api.Body<ConsentParams>(request);
                var user = state.FindUser(body.UserName);
                if (user == null)
                {
                    return Results.NotFound();
                }
                var employer = state.EmployerOf(user);
                return Api.Json(employer.Consents.Where(c => Status(user, c.ConsentId) == null)
                    .Select(c => c.ToReply(employer.EmployerId, user.PreferedLanguage)).ToList());
            });

            basic.MapGet(APISettings.GetUserConsentDetails, (string userName) =>
            {
                var user = state.FindUser(userName);
                return user == null ? Results.NotFound() : Api.Json(new UserConsentDetailsModel { UserName = user.UserName, Consents = StatusList(state, user) });
            });

            basic.MapPost(APISettings.SaveAllConsentsBasicAuth, (HttpRequest request) => SaveAllConsents(state, request));
            bearer.MapPost(APISettings.SaveAllConsentsBearerAuth, (HttpRequest request) => SaveAllConsents(state, request));

            basic.MapPost(APISettings.SendConsentEmailV2, async (HttpRequest request) =>
            {
                var body = await Api.Body<SentEmailConsentParams>(request);
                var user = state.FindUser(body.UserDetails?.UserName);
                if (user == null)
                {
                    return Results.NotFound();
                }
                SendConsentEmail(state, body.UserDetails.Email ?? user.Email, body.UserDetails.FullName ?? user.FullName, body.ConsentVariable ?? StatusList(state, user));
                return Api.Json("success");
            });
            #endregion
        }

        #region Helpers
        private static ConsentRecord ConsentOfType(ServerState state, UserRecord user, int consentTypeId)
        {
            return state.EmployerOf(user)?.Consents.FirstOrDefault(c => c.ConsentTypeId == consentTypeId);
        }

        private static string Status(UserRecord user, long consentId)
        {
            return user.ConsentStatuses.TryGetValue(consentId, out var status) ? status : null;
        }

        /// <summary>
        /// Records "Accept" or "Decline"; anything else (remind me later) leaves the consent open.
        /// </summary>
        private static void Record(UserRecord user, ConsentRecord consent, string status)
        {
            if (consent != null && (status == "Accept" || status == "Decline"))
            {
                user.ConsentStatuses[consent.ConsentId] = status;
            }
        }

        /// <summary>
        /// The user's answered consents as the app's ConsentUpdateModel.
        /// </summary>
        private static List<ConsentUpdateModel> StatusList(ServerState state, UserRecord user)
        {
            return state.EmployerOf(user).Consents.Where(c => Status(user, c.ConsentId) != null).Select(c => new ConsentUpdateModel
            {
                UserId = long.Parse(user.UserId),
                UserName = user.UserName,
                ConsentId = c.ConsentId,
                ConsentType = c.ConsentTypeId,
                ConsentStatus = Status(user, c.ConsentId),
                TestingConsentAgreement = c.ConsentTypeId == TestingConsent && Status(user, c.ConsentId) == "Accept"
            }).ToList();
        }

        /// <summary>
        /// A signed (or declined) consent; without a status the testing agreement decides.
        /// </summary>
        private static async Task<IResult> SaveSignedConsent(ServerState state, HttpRequest request, UserRecord signedIn)
        {
            var body = await Api.Body<ConsentUpdateModel>(request);
            var user = state.FindUser(body.UserName) ?? state.FindUserById(body.UserId) ?? signedIn;
            if (user == null)
            {
                return Api.Response("User not found");
            }
            var consents = state.EmployerOf(user).Consents;
            var consent = consents.FirstOrDefault(c => c.ConsentId == body.ConsentId) ?? consents.FirstOrDefault(c => c.ConsentTypeId == body.ConsentType);
            Record(user, consent, body.ConsentStatus ?? (body.TestingConsentAgreement ? "Accept" : "Decline"));
            return Api.Response(consent == null ? "Consent not found" : "success");
        }

        private static async Task<IResult> SaveAllConsents(ServerState state, HttpRequest request)
        {
            var body = await Api.Body<SaveAllConsentsParams>(request);
            var user = state.FindUser(body.UserName);
            if (user == null)
            {
                return Api.Response("User not found");
            }
            var consents = state.EmployerOf(user).Consents;
            foreach (var update in body.Consents ?? new List<ConsentUpdateModel>())
            {
                Record(user, consents.FirstOrDefault(c => c.ConsentId == update.ConsentId), update.ConsentStatus);
            }
            return Api.Response("success");
        }

        /// <summary>
        /// Whether the employer has a testing package, and whether the user still has to answer
        /// its testing consent.
        /// </summary>
        private static async Task<IResult> TestingPackage(ServerState state, HttpRequest request)
        {
            var body = await Api.Body<TestingPackageRequestParams>(request);
            var user = state.FindUserById(body.UserId) ?? state.FindUser(body.UserName);
            if (user == null)
            {
                return Results.NotFound();
            }
            var consent = ConsentOfType(state, user, TestingConsent);
            return Api.Json(new TestingStatusModel
            {
                HasTestingPackage = state.EmployerOf(user).HasTestingPackage,
                ConsentNotSigned = consent != null && Status(user, consent.ConsentId) == null,
                HideRemindMeLater = consent != null && !consent.ShowRemindMeLater
            });
        }

        private static void SendConsentEmail(ServerState state, string to, string fullName, List<ConsentUpdateModel> consents)
        {
            var lines = consents.Select(c => $"- consent {c.ConsentId} (type {c.ConsentType}): {c.ConsentStatus ?? (c.TestingConsentAgreement ? "Accept" : "Decline")}");
            state.SendEmail(to, "Your consents", $"Hello {fullName},\nthese are your answers to the consents:\n" + string.Join("\n", lines));
        }
        #endregion
    }
}
