using System;
using System.IO;
using System.Linq;
using RenlaVik.Helpers;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using RenlaVik.ViewModels;
using RenlaVik.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xunit;

namespace RenlaVik.Tests
{
    /// <summary>
    /// Notifications, push registration, settings, profile, password, about and help,
    /// typed at the screen of the app as the host starts it, against the stand-in server.
    /// </summary>
    [Collection(StandInServerCollection.Name)]
    public class SettingsAndNotificationTests
    {
        private const string Password = "Welcome#2024";
        private readonly StandInServerFixture _fixture;

        public SettingsAndNotificationTests(StandInServerFixture fixture)
        {
            _fixture = fixture;
        }

        #region Notifications and push registration
        /// <summary>
        /// The unread notification is marked in the list; opened, its body shows, the server
        /// holds it read and the list no longer marks it.
        /// </summary>
        [Fact]
        public void OpenedNotificationIsMarkedRead()
        {
            // Other tests may have left unread notifications for jdoe: only this one is unread here.
            var notifications = _fixture.Server.State.FindUser("jdoe").Notifications;
            notifications.ForEach(n => n.IsRead = n.EmailLogId != 9002);
            var notification = notifications.Single(n => n.EmailLogId == 9002);
            using (var host = AppHost.Installed())
            {
                LogIn(host);
                OpenNotifications(host);
                Assert.Contains("Item \"● | New test result", host.Screen);
                TapRow(host, "New test result");
                host.WaitFor(() => host.Page is NotificationDetailPage && notification.IsRead);
                Assert.Contains("WebView html \"<p>Your result of the test of 03/11/2024 is in: Negative.", host.Run("show"));
                host.Run("back");
                host.WaitFor(() => Show(host).Contains("Item \"New test result"));
                host.WaitFor(() => !PreferencesHelper.IsNotiBadgeVisible);
            }
        }

        /// <summary>
        /// Firebase's token of the new install is registered with the server for the user who
        /// signs in.
        /// </summary>
        [Fact]
        public void SignInRegistersThePushTokenWithTheServer()
        {
            var user = _fixture.Server.State.FindUser("jdoe");
            using (var host = AppHost.Installed())
            {
                LogIn(host);
                var token = PreferencesHelper.DeviceToken;
                Assert.False(string.IsNullOrEmpty(token));
                host.WaitFor(() => user.Devices.Any(d => d.PushNotificationToken == token && d.UserId == "101"));
            }
        }

        /// <summary>
        /// A push message has the menu fetch the new notification (the badge shows); tapping it
        /// opens the list with the notification.
        /// </summary>
        [Fact]
        public void PushMessageFetchesTheNewNotificationAndItsTapOpensTheList()
        {
            var user = _fixture.Server.State.FindUser("jdoe");
            user.Notifications.ForEach(n => n.IsRead = true);
            using (var host = AppHost.Installed())
            {
                LogIn(host);
                Assert.False(PreferencesHelper.IsNotiBadgeVisible);
                var pushed = _fixture.Server.State.Notify(user, "Attestation reminder", "<p>Please submit your attestation.</p>");
                try
                {
                    host.Run("push body=Attestation reminder");
                    host.WaitFor(() => PreferencesHelper.IsNotiBadgeVisible);
                    host.Run("show");
                    host.Run("tap " + AppHost.Number(host.Screen, "Notification \"Attestation reminder\""));
                    host.WaitFor(() => host.Page is NotificationsPage && Show(host).Contains("Item \"● | Attestation reminder"));
                }
                finally
                {
                    user.Notifications.Remove(pushed);
                    App.Database.DeleteNotificationAsync(pushed.EmailLogId).Wait();
                }
            }
        }

        /// <summary>
        /// A notificationDetail:// link in a body opens the notification it names; one the server
        /// does not know shows no data.
        /// </summary>
        [Fact]
        public void LinkInABodyOpensTheNotificationItNames()
        {
            using (var host = AppHost.Installed())
            {
                LogIn(host);
                OpenNotifications(host);
                TapRow(host, "New test result");
                host.WaitFor(() => host.Page is NotificationDetailPage);
                host.Run("show");
                host.Run("go 3 notificationDetail://int.portal.example/?9001");
                host.WaitFor(() => host.Screen.Contains("Daily Screening result") && host.Screen.Contains("cleared to go to work"));
                Assert.Equal(AppResources.No_data_found, SignInJobTests.Alert(host, "go 3 notificationDetail://int.portal.example/?424242"));
            }
        }

        /// <summary>
        /// The list shows a page of rows; scrolling near its end adds the next page, and a page
        /// with no rows leaves the offset where it was.
        /// </summary>
        [Fact]
        public void NotificationListLoadsTheNextPageNearItsEnd()
        {
            var user = _fixture.Server.State.FindUser("jdoe");
            var added = Enumerable.Range(1, 23).Select(i => _fixture.Server.State.Notify(user, "Reminder " + i, "<p>Reminder.</p>")).ToList();
            try
            {
                using (var host = AppHost.Installed())
                {
                    LogIn(host);
                    OpenNotifications(host);
                    var model = (NotificationsViewModel)host.Page.BindingContext;
                    var list = host.Page.FindByName<ListView>("notificationListView");
                    Assert.Equal(20, model.NotificationList.Count);
                    ScrollTo(host, list, 10);
                    host.WaitFor(() => model.NotificationList.Count == 25);
                    ScrollTo(host, list, 15);
                    Assert.Equal(25, model.NotificationListOffset);
                }
            }
            finally
            {
                user.Notifications.RemoveAll(added.Contains);
                App.Database.DeleteAllNotificationAsync().Wait();
            }
        }
        #endregion

        #region User profile
        /// <summary>
        /// The phone edited in the profile is saved on the server with its country code, and the
        /// app goes back to the menu.
        /// </summary>
        [Fact]
        public void EditedPhoneIsSavedInTheProfile()
        {
            var user = _fixture.Server.State.FindUser("jdoe");
            var phone = user.AltPhone;
            try
            {
                using (var host = AppHost.Installed())
                {
                    OpenProfile(host);
                    host.Run("type " + AppHost.Number(host.Screen, "Entry \"" + AppResources.Phone + "\"") + " 5555550123");
                    Assert.Equal(AppResources.Details_updated_successfully, SignInJobTests.Alert(host, "tap " + AppHost.Number(host.Screen, "Button \"" + AppResources.submit + "\"")));
                    host.WaitFor(() => host.Page is MenuPage);
                    Assert.Equal("+15555550123", user.AltPhone);
                }
            }
            finally
            {
                user.AltPhone = phone;
            }
        }

        /// <summary>
        /// An e-mail that is no address is refused before anything is sent.
        /// </summary>
        [Fact]
        public void InvalidEmailInTheProfileIsRefused()
        {
            var user = _fixture.Server.State.FindUser("jdoe");
            using (var host = AppHost.Installed())
            {
                OpenProfile(host);
                host.Run("type " + AppHost.Number(host.Screen, "Entry \"" + AppResources.Email + "\"") + " jane.doe@");
                Assert.Equal(AppResources.Invalid_Email_Id, SignInJobTests.Alert(host, "tap " + AppHost.Number(host.Screen, "Button \"" + AppResources.submit + "\"")));
                Assert.IsType<UserProfilePage>(host.Page);
                Assert.Equal("jane.doe@example.com", user.AltEmail);
            }
        }
        #endregion

        #region Change password
        /// <summary>
        /// The new password, once changed, signs in after a log out.
        /// </summary>
        [Fact]
        public void ChangedPasswordSignsIn()
        {
            var user = _fixture.Server.State.FindUser("jdoe");
            try
            {
                using (var host = AppHost.Installed())
                {
                    OpenChangePassword(host);
                    host.Run("type 2 " + Password);
                    host.Run("type 3 Spring#2025");
                    Assert.Equal(AppResources.Password_changed_successfully, SignInJobTests.Alert(host, "type 4 Spring#2025"));
                    host.WaitFor(() => host.Page is SettingsPage);
                    host.Run("show");
                    host.Run("tap " + AppHost.Number(host.Screen, AppResources.Logout));
                    host.Run("answer " + AppResources.Logout);
                    LogIn(host, "Spring#2025");
                }
            }
            finally
            {
                user.SetPassword(Password);
            }
        }

        /// <summary>
        /// A new password that breaks the password rules or is typed differently the second time,
        /// or a wrong current password, leaves the password as it was.
        /// </summary>
        [Fact]
        public void MismatchedOrWrongPasswordsAreRefused()
        {
            var user = _fixture.Server.State.FindUser("jdoe");
            using (var host = AppHost.Installed())
            {
                OpenChangePassword(host);
                host.Run("type 2 " + Password);
                host.Run("type 3 spring");
                Assert.Equal(AppResources.Password_Rules, SignInJobTests.Alert(host, "type 4 spring"));
                host.Run("type 3 Spring#2025");
                Assert.Equal(AppResources.Passwords_do_not_match, SignInJobTests.Alert(host, "type 4 Spring#2026"));
                host.Run("type 2 Not-the-password#1");
                Assert.Equal(AppResources.Unable_to_change_the_password_Please_check_the_current_password, SignInJobTests.Alert(host, "type 4 Spring#2025"));
                Assert.True(user.CheckPassword(Password));
            }
        }
        #endregion

        #region App language and biometric unlock
        /// <summary>
        /// The language picked in the settings is the app's language (the menu shows its texts),
        /// and still is after the app starts again.
        /// </summary>
        [Fact]
        public void ChosenAppLanguageIsKeptAfterARestart()
        {
            var culture = LocalizationResourceManager.Current.CurrentCulture;
            try
            {
                using (var host = AppHost.Installed())
                {
                    OpenSettings(host);
                    host.Run("tap " + AppHost.Number(host.Screen, AppResources.App_Language));
                    Assert.StartsWith("Picker", host.Question);
                    host.Run("answer Spanish");
                    Assert.Equal("es", LocalizationResourceManager.Current.CurrentCulture.Name);
                    host.Run("tap " + AppHost.Number(host.Screen, "backNavIcon"));
                    host.WaitFor(() => host.Page is MenuPage && host.Run("show").Contains("  Configuración\n"));
                }
                using (var host = AppHost.Started())
                {
                    SignInJobTests.WaitForMenu(host);
                    Open(host, AppResources.Settings, () => host.Page is SettingsPage);
                    Assert.Contains(AppResources.App_Language + "\n  Spanish", host.Screen);
                    Assert.Equal("es", LocalizationResourceManager.Current.CurrentCulture.Name);
                }
            }
            finally
            {
                LocalizationResourceManager.Current.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Turning biometric unlock on asks the sensor: refused, it stays off; passed, it is on and
        /// the app asks the sensor when it comes back from the background.
        /// </summary>
        [Fact]
        public void BiometricUnlockNeedsTheSensorAndIsAskedForOnResume()
        {
            using (var host = AppHost.Installed())
            {
                OpenSettings(host);
                var toggle = "tap " + AppHost.Number(host.Screen, "Switch \"" + AppResources.Use_Fingerprint_to_login + "\"");
                host.Run(toggle);
                host.Run("answer no");
                Assert.Contains("Switch \"" + AppResources.Use_Fingerprint_to_login + "\" = off", host.Run("show"));
                Assert.False(PreferencesHelper.IsFingerEnabled);
                host.Run(toggle);
                Assert.StartsWith("Fingerprint", host.Question);
                host.Run("answer yes");
                Assert.True(PreferencesHelper.IsFingerEnabled);

                host.Run("back");
                host.Run("sleep");
                host.Run("resume");
                host.WaitFor(() => host.Page is AuthenticationPage && host.Question != null && host.Question.StartsWith("Fingerprint"));
                host.Run("answer yes");
                SignInJobTests.WaitForMenu(host);
            }
        }
        #endregion

        #region About and help
        /// <summary>
        /// About's page opens in the browser, the privacy policy is downloaded and opened in the PDF
        /// viewer, and Help shows the employer's help text.
        /// </summary>
        [Fact]
        public void AboutOpensItsDocumentsAndHelpShowsTheEmployersText()
        {
            using (var host = AppHost.Installed())
            {
                LogIn(host);
                Open(host, AppResources.About, () => host.Page is AboutPage);
                TapRow(host, AppResources.About_ObraVo);
                Assert.Contains("Opened by another app: Browser: " + AdminSettings.AboutUrl, host.Output);

                TapRow(host, AppResources.Data_Privacy_Policy);
                var pdf = Path.Combine(DependencyService.Get<IFilesService>().StorageDirectory, "PdfFiles", "data-privacy-policy.pdf");
                host.WaitFor(() => !((AboutViewModel)host.Page.BindingContext).IsPageBusy);
                Assert.StartsWith("%PDF", File.ReadAllText(pdf));
                Assert.Contains("Opened by another app: Intent { act=android.intent.action.VIEW dat=content://com.obravoapps.workmatters.fileprovider" + pdf + " typ=application/pdf", host.Output);

                TapRow(host, AppResources.Help);
                host.WaitFor(() => host.Page is HelpAppPage && Show(host).Contains("WebView html \"<p>Questions about the app? Call Northwind Clinics HR"));
            }
        }

        /// <summary>
        /// Help is in the app's language when the employer wrote it in that language.
        /// </summary>
        [Fact]
        public void HelpFollowsTheAppLanguage()
        {
            var culture = LocalizationResourceManager.Current.CurrentCulture;
            try
            {
                using (var host = AppHost.Installed())
                {
                    LogIn(host);
                    // Spanish kept as the app language, as the settings keep it.
                    PreferencesHelper.PreferredAppLanguage = "es";
                    Open(host, AppResources.About, () => host.Page is AboutPage);
                    TapRow(host, AppResources.Help);
                    host.WaitFor(() => host.Page is HelpAppPage && Show(host).Contains("WebView html \"<p>Preguntas sobre la app?"));
                }
            }
            finally
            {
                LocalizationResourceManager.Current.CurrentCulture = culture;
            }
        }
        #endregion

        #region Helpers
        private static void LogIn(AppHost host, string password = Password)
        {
            SignInJobTests.LogIn(host, "jdoe", password);
        }

        /// <summary>
        /// Taps the entry with the text and waits until the page it opens is ready.
        /// </summary>
        private static void Open(AppHost host, string entry, Func<bool> ready)
        {
            host.Run("tap " + AppHost.Number(host.Screen, entry));
            host.WaitFor(ready);
            host.Run("show");
        }

        private static void OpenNotifications(AppHost host)
        {
            Open(host, AppResources.Notification, () => host.Page is NotificationsPage && ((NotificationsViewModel)host.Page.BindingContext).NotificationListOffset > 0);
        }

        private static void OpenSettings(AppHost host)
        {
            LogIn(host);
            Open(host, AppResources.Settings, () => host.Page is SettingsPage);
        }

        private static void OpenProfile(AppHost host)
        {
            OpenSettings(host);
            Open(host, AppResources.UserProfile, () => host.Page is UserProfilePage && ((UserProfileViewModel)host.Page.BindingContext).UserDisplayName != null);
        }

        private static void OpenChangePassword(AppHost host)
        {
            OpenSettings(host);
            Open(host, AppResources.Change_Password, () => host.Page is ChangePasswordPage);
        }

        private static string Show(AppHost host)
        {
            return host.Run("show");
        }

        /// <summary>
        /// Taps what a list row holds (the row's own tap target is the line after its item).
        /// </summary>
        private static void TapRow(AppHost host, string text)
        {
            var lines = host.Screen.Split('\n');
            var index = Array.FindIndex(lines, l => l.Contains("Item \"") && l.Contains(text));
            Assert.True(index >= 0, "No row \"" + text + "\" on the screen:\n" + host.Screen);
            host.Run("tap " + NumberOf(lines[index + 1]));
        }

        private static string NumberOf(string line)
        {
            line = line.TrimStart();
            return line.Substring(1, line.IndexOf(']') - 1);
        }

        /// <summary>
        /// The row comes into view, as when the user scrolls the list to it.
        /// </summary>
        private static void ScrollTo(AppHost host, ListView list, int row)
        {
            Device.BeginInvokeOnMainThread(() => ((IListViewController)list).SendCellAppearing(((ITemplatedItemsView<Cell>)list).TemplatedItems[row]));
            host.WaitIdle();
        }
        #endregion
    }
}
