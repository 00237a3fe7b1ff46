// Stand-in for the app's backend: sign-in, session tokens, devices and account recovery.
using RenlaVik.Models;
using RenlaVik.Settings;

namespace RenlaVik.Server.Endpoints
{
    /// <summary>
    /// Sign-in (user name, then password or the SSO key), tokens, devices, password change and
    /// the recovery of a forgotten user name or password.
    /// </summary>
    public static class Accounts
    {
        public static void Map(RouteGroupBuilder basic, RouteGroupBuilder bearer, ServerState state)
        {
            #region Sign-in
            // The user name comes encrypted; the reply carries it and the site key encrypted.
            basic.MapPost(APISettings.LoginDetailsV2, async (HttpRequest request) =>
            {
                var body = await Api.Body<VerifyUserNameParams>(request);
                var user = state.FindUser(body.UserName);
                if (user == null)
                {
                    return Results.NotFound();
                }
                var reply = user.ToUserModel();
                reply.UserName = Cipher.Encrypt(user.UserName);
                reply.SiteKey = Cipher.Encrypt(user.SiteKey);
                return Api.Json(reply);
            });

            // A wrong password answers a user without UserId; after MaxFailedAttempts wrong ones
            // in a row the account is locked until the password is reset.
            basic.MapPost(APISettings.VerifyPasswordV2, async (HttpRequest request) =>
            {
                var body = await Api.Body<VerifyPasswordParams>(request);
                var user = state.FindUser(body.UserName);
                if (user == null)
                {
                    return Api.Json(new UserModel());
                }
                if (user.AccountLocked)
                {
                    return Api.Json(new UserModel { AccountLocked = true });
                }
                var verified = body.SSOFlag
                    ? user.SSOFlag && body.SSOKey == APISettings.SSOKey
                    : user.CheckPassword(Cipher.Plain(body.Password));
                if (!verified)
                {
                    user.FailedAttempts++;
                    user.AccountLocked = user.FailedAttempts >= state.Settings.MaxFailedAttempts;
                    return Api.Json(new UserModel { AccountLocked = user.AccountLocked, AccessFailCount = user.FailedAttempts.ToString() });
                }
                user.FailedAttempts = 0;
                user.HasLoggedIn = true;
                var reply = user.ToUserModel();
                reply.Token = Api.IssueAccessToken(state, user);
                reply.RT = Api.IssueRefreshToken(state, user);
                reply.UserSession = state.Settings.UserSessionMinutes;
                return Api.Json(reply);
            });

            // An unknown or used refresh token answers 400; a used one is forgotten.
            basic.MapPost(APISettings.RefreshToken, async (HttpRequest request) =>
            {
                var body = await Api.Body<RefreshTokenParams>(request);
                if (body.RefreshToken == null || !state.RefreshTokens.Remove(body.RefreshToken, out var userId))
                {
                    return Api.Json("Invalid refresh token", 400);
                }
                var user = state.FindUserById(userId);
                return Api.Json(new RefreshTokenParams
                {
                    AccessToken = Api.IssueAccessToken(state, user),
                    RefreshToken = Api.IssueRefreshToken(state, user)
                });
            });

            bearer.MapPost(APISettings.UserInfo, async (HttpContext context) =>
            {
                var body = await Api.Body<VerifyUserNameParams>(context.Request);
                var user = state.FindUser(body.UserName) ?? Api.CurrentUser(context);
                var reply = user.ToUserModel();
                reply.MenuItems = reply.MenuItems ?? state.EmployerOf(user)?.MenuItems;
                reply.UserSession = state.Settings.UserSessionMinutes;
                return Api.Json(reply);
            });
            #endregion

            #region Devices
            bearer.MapPost(APISettings.AddDevice, async (HttpContext context) =>
            {
                var body = await Api.Body<AddDeviceParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                user.Devices.RemoveAll(d => d.PushNotificationToken == body.PushNotificationToken);
                user.Devices.Add(body);
                return Api.Json("success");
            });

            bearer.MapPost(APISettings.DeleteDevice, async (HttpContext context) =>
            {
                var body = await Api.Body<DeleteDeviceParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                user.Devices.RemoveAll(d => d.PushNotificationToken == body.PushNotificationToken);
                return Api.Json("success");
            });
            #endregion

            #region Password and contact details
            bearer.MapPost(APISettings.ChangePassword, async (HttpContext context) =>
            {
                var body = await Api.Body<ChangePasswordModel>(context.Request);
                var user = state.FindUser(body.UserName) ?? Api.CurrentUser(context);
                var newPassword = Cipher.Plain(body.NewPassword);
                if (!user.CheckPassword(Cipher.Plain(body.OldPassword)) || string.IsNullOrEmpty(newPassword))
                {
                    return Api.Json("The current password is not correct");
                }
                user.SetPassword(newPassword);
                return Api.Json("success");
            });

            // The details the app asks for after sign-in when they are missing.
            bearer.MapPost(APISettings.SavePhone, async (HttpContext context) =>
            {
                var body = await Api.Body<UserPreferenceParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                user.AltPhone = body.PhonePrompt ?? user.AltPhone;
                user.AltEmail = body.AltEmail ?? user.AltEmail;
                user.DoNotAsk_Email = body.DoNotAskEmail;
                user.TimezoneId = body.TimezoneId != 0 ? body.TimezoneId : user.TimezoneId;
                user.DOB = body.DOB != DateTime.MinValue ? body.DOB : user.DOB;
                return Api.Json(true);
            });
            #endregion

            #region Recovery
            basic.MapPost(APISettings.VerifyEmail, async (HttpRequest request) =>
            {
                var body = await Api.Body<VerifyEmailParams>(request);
                var user = state.Users.FirstOrDefault(u => !string.IsNullOrEmpty(body.Email)
                    && (string.Equals(u.Email, body.Email, StringComparison.OrdinalIgnoreCase) || string.Equals(u.AltEmail, body.Email, StringComparison.OrdinalIgnoreCase)));
                return user == null ? Results.NotFound() : Api.Json(user.ToUserModel());
            });

            basic.MapPost(APISettings.SendUsername, async (HttpRequest request) =>
            {
                var body = await Api.Body<UserNameOnlyParam>(request);
                var user = state.FindUser(body.UserName);
                if (user == null)
                {
                    return Results.NotFound();
                }
                state.SendEmail(user.Email, "Your user name", $"Hello {user.FullName},\nyour user name is {user.UserName}.");
                return Api.Json("success");
            });

            basic.MapGet(APISettings.GetSecurityQuestions, () => Api.Json(state.SecurityQuestions));

            // One of the questions the user answered at registration, picked at random.
            basic.MapPost(APISettings.GetUserSecurityQuestion, async (HttpRequest request) =>
            {
                var body = await Api.Body<GetQuestionAndAnswerParams>(request);
                var user = state.FindUser(body.UserName);
                if (user == null || user.SecurityAnswers.Count == 0)
                {
                    return Results.NotFound();
                }
                var questionId = user.SecurityAnswers.Keys.ElementAt(Random.Shared.Next(user.SecurityAnswers.Count));
                var question = state.SecurityQuestions.First(q => q.questionId == questionId);
                return Api.Json(new QuestionAnswerModel { QuestionId = questionId.ToString(), Question = question.question, langKey = question.langKey });
            });

            basic.MapPost(APISettings.VerifyUserSecurityQuestion, async (HttpRequest request) =>
            {
                var body = await Api.Body<VerifyUserSecurityQuestion>(request);
                return Api.Json(AnswerIsRight(state.FindUser(body.UserName), body.QuestionId, body.Answer));
            });

            // A right answer sets the new password and unlocks the account.
            basic.MapPost(APISettings.ResetPasswordWithSecurityQuestionV2, async (HttpRequest request) =>
            {
                var body = await Api.Body<ResetPasswordParams>(request);
                var user = state.FindUser(body.UserName);
                var password = Cipher.Plain(body.Password);
                if (!AnswerIsRight(user, body.QuestionId, body.Answer) || string.IsNullOrEmpty(password))
                {
                    return Api.Json("The answer is not correct");
                }
                user.SetPassword(password);
                user.AccountLocked = false;
                user.FailedAttempts = 0;
                return Api.Json("success");
            });
            #endregion
        }

        private static bool AnswerIsRight(UserRecord user, string questionId, string answer)
        {
            return user != null && int.TryParse(questionId, out var id)
                && user.SecurityAnswers.TryGetValue(id, out var hash) && hash == ServerState.HashAnswer(answer);
        }
    }
}
