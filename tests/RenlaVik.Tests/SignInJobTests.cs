using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Settings;
using RenlaVik.ViewModels;
using RenlaVik.Views;
using RenlaVik.Views.Registration;
using Xamarin.Forms;
using Xunit;

namespace RenlaVik.Tests
{
    /// <summary>
    /// The start and signing in, typed at the screen of the app as the host
    /// starts it, against the stand-in server.
    /// </summary>
    [Collection(StandInServerCollection.Name)]
    public class SignInJobTests
    {
        private const string Password = "Welcome#2024";
        private readonly StandInServerFixture _fixture;

        public SignInJobTests(StandInServerFixture fixture)
        {
            _fixture = fixture;
        }

        #region Start
        /// <summary>
        /// The landing page checks maintenance and the app version, then the login page lists the
        /// user name entry and its button.
        /// </summary>
        [Fact]
        public void StartGoesFromTheLandingPageToTheLoginPage()
        {
            using (var host = AppHost.Installed())
            {
                host.WaitFor(() => host.Page is LoginPage);
                Assert.Contains("=== InitialLandingPage ===", host.Output);
                Assert.Contains("[1] Entry \"" + AppResources.username + "\" = \"\"", host.Screen);
                Assert.Contains("[3] Button \"" + AppResources.Continue + "\"", host.Screen);
            }
        }

        /// <summary>
        /// A server version newer in major and minor than the installed one asks for the update;
        /// cancelling an optional one goes on to the login page.
        /// </summary>
        [Fact]
        public void NewerServerVersionAsksForTheUpdate()
        {
            var settings = _fixture.Server.State.Settings;
            var installed = settings.AppVersion;
            settings.AppVersion = new VersionUpdateModel { AppVersion = "1.1.0", IsAppUpdateCompulsory = false };
            try
            {
                using (var host = AppHost.Installed())
                {
                    host.WaitFor(() => host.Question != null);
                    Assert.Contains(AppResources.Your_app_version_is_out_of_date, host.Question);
                    host.Run("answer " + AppResources.cancel);
                    host.WaitFor(() => host.Page is LoginPage);
                }
            }
            finally
            {
                settings.AppVersion = installed;
            }
        }
        #endregion

        #region Log in
        /// <summary>
        /// A seeded user's name and password reach the menu with the employer's tiles and the
        /// optional ones the server allows.
        /// </summary>
        [Fact]
        public void UserNameAndPasswordReachTheMenu()
        {
            using (var host = AppHost.Installed())
            {
                LogIn(host, "jdoe", Password);
                foreach (var tile in new[] { "Daily Screening", "Risk Stratification", AppResources.Testing, AppResources.Medical_Testing_History,
                    AppResources.Attestation, AppResources.Order, AppResources.Notification, AppResources.Settings, AppResources.About })
                {
                    Assert.Contains(tile, host.Screen);
                }
            }
        }

        /// <summary>
        /// The first wrong password says so, the next ones warn of the lock, and once the server
        /// locks the account even the right password is refused.
        /// </summary>
        [Fact]
        public void WrongPasswordsWarnThenLockTheAccount()
        {
            var user = _fixture.Server.State.FindUser("jdoe");
            try
            {
                using (var host = AppHost.Installed())
                {
                    ToPasswordStep(host, "jdoe");
                    Assert.Equal(AppResources.Invalid_Username_Password, Alert(host, "type 1 wrong-1"));
                    for (int attempt = 2; attempt < _fixture.Server.State.Settings.MaxFailedAttempts; attempt++)
                    {
                        Assert.Equal(AppResources.Multiple_failed_attempts_will_lock_your_account, Alert(host, "type 1 wrong-" + attempt));
                    }
                    Assert.Equal(AppResources.Your_Account_Is_Locked, Alert(host, "type 1 wrong-last"));
                    Assert.Equal(AppResources.Your_Account_Is_Locked, Alert(host, "type 1 " + Password));
                    Assert.IsType<LoginPage>(host.Page);
                }
            }
            finally
            {
                user.AccountLocked = false;
                user.FailedAttempts = 0;
            }
        }

        /// <summary>
        /// After the password, a user who has not signed the legal agreement is taken to the
        /// consent page instead of the menu.
        /// </summary>
        [Fact]
        public void GateSendsAUserWithoutTheLegalAgreementToTheConsentPage()
        {
            var user = _fixture.Server.State.FindUser("jdoe");
            user.Legal_agreement = false;
            try
            {
                using (var host = AppHost.Installed())
                {
                    LogIn(host, "jdoe", Password, toMenu: false);
                    host.WaitFor(() => host.Page is RegistrationValidationKeyPage);
                }
            }
            finally
            {
                user.Legal_agreement = true;
            }
        }
        #endregion

        #region Company sign-in
        /// <summary>
        /// The SSO user's name opens the provider's sign-in in the browser tab; its redirect comes
        /// back to the app, which the server then lets in.
        /// </summary>
        [Fact]
        public void SsoUserSignsInThroughTheProvider()
        {
            using (var host = AppHost.Installed())
            {
                host.WaitFor(() => host.Page is LoginPage);
                host.Run("type 1 sam.taylor@fabrikam.example");
                WaitForMenu(host);
                Assert.Equal("sam.taylor@fabrikam.example", AdminSettings.SSOInfoModel.SSOUserName);
                Assert.False(string.IsNullOrEmpty(PreferencesHelper.SSORefreshToken));
                Assert.Equal("104", AdminSettings.User.UserId);
            }
        }
        #endregion

        #region Unlock and log out
        /// <summary>
        /// With biometric unlock on, the next start asks the sensor: yes opens the menu; refused,
        /// the password opens it.
        /// </summary>
        [Fact]
        public void SensorOrPasswordUnlocksTheSavedSession()
        {
            using (var host = AppHost.Installed())
            {
                LogIn(host, "jdoe", Password);
            }
            PreferencesHelper.IsFingerEnabled = true;
            using (var host = AppHost.Started())
            {
                host.WaitFor(() => host.Question != null && host.Question.StartsWith("Fingerprint"));
                Assert.IsType<AuthenticationPage>(host.Page);
                host.Run("answer yes");
                WaitForMenu(host);
            }
            using (var host = AppHost.Started())
            {
                host.WaitFor(() => host.Question != null && host.Question.StartsWith("Fingerprint"));
                host.Run("answer no");
                host.Run("type 2 " + Password);
                WaitForMenu(host);
            }
        }

        /// <summary>
        /// Log out from the unlock page: confirmed, the session is cleared, the device the app
        /// registered is deleted on the server and the login page shows.
        /// </summary>
        [Fact]
        public void LogOutReturnsToTheLoginPageAndDeletesTheDevice()
        {
            var user = _fixture.Server.State.FindUser("jdoe");
            using (var host = AppHost.Installed())
            {
                // The push token Firebase gives the app.
                PreferencesHelper.DeviceToken = "push-token-logout-test";
                LogIn(host, "jdoe", Password);
                host.WaitFor(() => user.Devices.Any(d => d.PushNotificationToken == "push-token-logout-test"));
            }
            PreferencesHelper.IsFingerEnabled = true;
            using (var host = AppHost.Started())
            {
                host.WaitFor(() => host.Question != null && host.Question.StartsWith("Fingerprint"));
                host.Run("answer no");
                host.Run("tap 4");
                Assert.Contains(AppResources.LogoutAlert, host.Question);
                host.Run("answer " + AppResources.Logout);
                host.WaitFor(() => host.Page is LoginPage);
                Assert.DoesNotContain(user.Devices, d => d.PushNotificationToken == "push-token-logout-test");
                Assert.True(string.IsNullOrEmpty(new PreferencesHelper().GetUserDetails().UserId));
            }
        }

        /// <summary>
        /// An SSO user's log out, after a restart, also ends the provider's session: its refresh
        /// token no longer works.
        /// </summary>
        [Fact]
        public async Task SsoLogOutEndsTheProviderSession()
        {
            using (var host = AppHost.Installed())
            {
                host.WaitFor(() => host.Page is LoginPage);
                host.Run("type 1 sam.taylor@fabrikam.example");
                WaitForMenu(host);
            }
            var refreshToken = PreferencesHelper.SSORefreshToken;
            PreferencesHelper.IsFingerEnabled = true;
            using (var host = AppHost.Started())
            {
                host.WaitFor(() => host.Question != null && host.Question.StartsWith("Fingerprint"));
                host.Run("answer no");
                host.Run("tap 2");
                host.Run("answer " + AppResources.Logout);
                host.WaitFor(() => host.Page is LoginPage);
            }
            using (var client = new HttpClient())
            {
                var refresh = await client.PostAsync("http://localhost:443/sso/token", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["grant_type"] = "refresh_token",
                    ["refresh_token"] = refreshToken,
                    ["client_id"] = _fixture.Server.State.FindUser("sam.taylor@fabrikam.example").SSOMobile_ClientId
                }));
                Assert.Equal(HttpStatusCode.BadRequest, refresh.StatusCode);
            }
        }
        #endregion

        #region Missing details
        /// <summary>
        /// A user without alternate phone, e-mail, time zone and date of birth is asked for them
        /// after signing in; a short phone number is refused; saved, they are on the server and
        /// the menu shows.
        /// </summary>
        [Fact]
        public void MissingDetailsAreAskedForAndSaved()
        {
            var user = _fixture.Server.State.FindUser("jdoe");
            var kept = (user.AltPhone, user.AltEmail, user.TimezoneId, user.DOB);
            (user.AltPhone, user.AltEmail, user.TimezoneId, user.DOB) = (null, null, 0, DateTime.MinValue);
            try
            {
                using (var host = AppHost.Installed())
                {
                    LogIn(host, "jdoe", Password, toMenu: false);
                    host.WaitFor(() => host.Page is RequestMissingDetailsPage && ((RequestMissingDetailsViewModel)host.Page.BindingContext).TimeZonesList != null);
                    host.Run("show");
                    host.Run("type 2 55501");
                    Assert.Equal(AppResources.Enter_valid_phone_with_country_code, Alert(host, "tap 7"));
                    host.Run("type 2 5555550199");
                    host.Run("type 3 jane.other@example.com");
                    host.Run("pick 5 2");
                    host.Run("pick 6 1990-04-12");
                    host.Run("tap 7");
                    WaitForMenu(host);
                }
                Assert.Equal("+15555550199", user.AltPhone);
                Assert.Equal("jane.other@example.com", user.AltEmail);
                Assert.Equal(2, user.TimezoneId);
                Assert.Equal(new DateTime(1990, 4, 12), user.DOB);
            }
            finally
            {
                (user.AltPhone, user.AltEmail, user.TimezoneId, user.DOB) = kept;
            }
        }
        #endregion

        #region Session
        /// <summary>
        /// A call answered 401 (an access token the server no longer takes) gets a new token with
        /// the refresh token and is made again.
        /// </summary>
        [Fact]
        public void RefusedTokenIsRefreshedAndTheCallMadeAgain()
        {
            using (var host = AppHost.Installed())
            {
                LogIn(host, "jdoe", Password);
                var refreshToken = AdminSettings.User.RT;
                AdminSettings.User.Token = "a-token-the-server-does-not-take";
                Device.BeginInvokeOnMainThread(() => ((MenuViewModel)host.Page.BindingContext).UpdateFetchUserData());
                host.WaitFor(() => AdminSettings.User.RT != refreshToken);
                Assert.True(new JwtSecurityTokenHandler().ReadJwtToken(AdminSettings.User.Token).ValidTo > DateTime.UtcNow);
                Assert.Equal("Jane", AdminSettings.User.FirstName);
                Assert.False(_fixture.Server.State.RefreshTokens.ContainsKey(refreshToken));
            }
        }

        /// <summary>
        /// Back after longer than the session's minutes, the app logs out and says the session
        /// timed out; back within them, it goes on to the menu.
        /// </summary>
        [Fact]
        public void SessionEndsAfterItsMinutes()
        {
            using (var host = AppHost.Installed())
            {
                LogIn(host, "jdoe", Password);
                host.Run("sleep");
                host.Run("resume");
                WaitForMenu(host);

                host.Run("sleep");
                PreferencesHelper.SessionTimeOutStartDateTime = DateTime.Now.AddMinutes(-PreferencesHelper.UserSession - 1).ToString(AdminSettings.SendDateFormat);
                host.Run("resume");
                host.WaitFor(() => host.Page is LoginPage && host.Question != null);
                Assert.Contains(AppResources.Session_timed_out, host.Question);
            }
        }
        #endregion

        #region Recovery
        /// <summary>
        /// An unknown recovery e-mail is refused; the user's own gets the user name mailed.
        /// </summary>
        [Fact]
        public void ForgottenUserNameIsMailed()
        {
            using (var host = AppHost.Installed())
            {
                host.WaitFor(() => host.Page is LoginPage);
                host.Run("tap 4");
                Assert.IsType<ForgotUsernamePage>(host.Page);
                Assert.Equal(AppResources.Unable_to_verify_account_details, Alert(host, "type 1 nobody@example.com"));
                host.Run("type 1 jane.doe@example.com");
                host.Run("answer OK");
                host.WaitFor(() => host.Page is LoginPage);
                Assert.Contains("your user name is jdoe", _fixture.Server.State.SentEmails.Last());
            }
        }

        /// <summary>
        /// A wrong answer to the security question is refused; the right one lets the user set a
        /// new password, which must keep the password rules and then signs in.
        /// </summary>
        [Fact]
        public void ForgottenPasswordIsResetAndTheNewOneSignsIn()
        {
            var user = _fixture.Server.State.FindUser("jdoe");
            var answers = new[] { "Rex", "Springfield", "Blue" };
            try
            {
                using (var host = AppHost.Installed())
                {
                    ToPasswordStep(host, "jdoe");
                    host.Run("tap 4");
                    host.WaitFor(() => host.Page is ForgotPasswordPage && ((ForgotPasswordViewModel)host.Page.BindingContext).SecurityQuestion != null);
                    var question = _fixture.Server.State.SecurityQuestions.First(q => q.question == ((ForgotPasswordViewModel)host.Page.BindingContext).SecurityQuestion);
                    Assert.Equal(AppResources.Account_details_doesn_t_match, Alert(host, "type 1 not-the-answer"));
                    host.Run("type 1 " + answers[question.questionId - 1]);
                    host.WaitFor(() => ((ForgotPasswordViewModel)host.Page.BindingContext).IsPasswordVisible);
                    host.Run("show");
                    Assert.Equal(AppResources.Password_Rules, Alert(host, "type 1 short"));
                    Assert.Equal(AppResources.Password_has_been_reset_successfully, Alert(host, "type 1 Spring#2025"));
                    LogIn(host, "jdoe", "Spring#2025");
                }
            }
            finally
            {
                user.SetPassword(Password);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Types the user name and waits for the password step.
        /// </summary>
        private static void ToPasswordStep(AppHost host, string userName)
        {
            host.WaitFor(() => host.Page is LoginPage);
            host.Run("type 1 " + userName);
            host.WaitFor(() => host.Page.BindingContext is LoginViewModel login && login.IsPasswordEntryVisible);
            host.Run("show");
        }

        internal static void LogIn(AppHost host, string userName, string password, bool toMenu = true)
        {
            ToPasswordStep(host, userName);
            host.Run("type 1 " + password);
            if (toMenu)
            {
                WaitForMenu(host);
            }
        }

        /// <summary>
        /// Waits for the menu with its tiles, and shows it.
        /// </summary>
        internal static void WaitForMenu(AppHost host)
        {
            host.WaitFor(() => host.Page is MenuPage menu && menu.BindingContext is MenuViewModel model && model.TileItems != null);
            host.Run("show");
        }

        /// <summary>
        /// Runs the command and answers the alert it raised; gives the alert's message.
        /// </summary>
        internal static string Alert(AppHost host, string command)
        {
            host.Run(command);
            host.WaitFor(() => host.Question != null);
            var message = host.Question.Split(": ", 2)[1];
            host.Run("answer OK");
            return message.Substring(0, message.LastIndexOf(" [", StringComparison.Ordinal));
        }
        #endregion
    }
}
