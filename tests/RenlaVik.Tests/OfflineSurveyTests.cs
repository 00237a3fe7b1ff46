using System;
using System.Linq;
using RenlaVik.Helpers;
using RenlaVik.Settings;
using RenlaVik.Views;
using RenlaVik.Views.OfflineSurey;
using RenlaVik.Views.WorkMatters.OfflineSurey;
using Xunit;
using static RenlaVik.Tests.RegistrationTests;

namespace RenlaVik.Tests
{
    /// <summary>
    /// The maintenance screen with its offline survey when the server is down: no stand-in
    /// server runs for these tests.
    /// </summary>
    public class ServerDownTests
    {
        public ServerDownTests()
        {
            PreferencesHelper.ClearAll();
            AdminSettings.User = null;
            AdminSettings.LastServerSuccessTime = DateTime.MinValue;
        }

        [Fact]
        public void OfflineSurveyOfTheMaintenanceScreenEndsOnItsStatus()
        {
            using var host = new AppHost();
            host.WaitFor(() => host.Page is OfflineSurveyHomePage);
            Assert.Contains("The server cannot be reached right now.", host.Run("show"));

            Act(host, "tap", "Button \"Take a survey offline\"");
            host.WaitFor(() => host.Page is SubOfflineSurveyPage);
            Act(host, "tap", "Button \"Yes\"");
            // A check item is ticked by tapping its row's grid: the fifth is "None of the above".
            Act(host, "tap", "Grid", null, 5);
            Act(host, "tap", "Button \"Next\"");
            Act(host, "tap", "Button \"No\"");

            host.WaitFor(() => host.Page is OfflineSurveyStatusPage);
            string status = host.Run("show");
            Assert.Contains("Offline Screening", status);
            Assert.Contains("Go to Work", status);
            // The status card is captured as a PNG and handed to the share sheet.
            Act(host, "tap", "Button \"Share Card\"");
            var card = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "OfflineSurveyStatusResult.jpg");
            Assert.Contains("Opened by another app: Share: ", host.Output);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, System.IO.File.ReadAllBytes(card).Take(4));
            Act(host, "tap", "Button \"HOME\"");
            host.WaitFor(() => host.Page is OfflineSurveyHomePage);
        }
    }

    /// <summary>
    /// The guest survey from the login page and the maintenance window, with the
    /// stand-in server running.
    /// </summary>
    [Collection(StandInServerCollection.Name)]
    public class OfflineSurveyTests
    {
        private readonly StandInServerFixture _fixture;

        public OfflineSurveyTests(StandInServerFixture fixture)
        {
            _fixture = fixture;
            PreferencesHelper.ClearAll();
            AdminSettings.User = null;
        }

        [Fact]
        public void GuestTakesTheVisitorSurveyFromTheLoginPage()
        {
            using var host = new AppHost();
            host.WaitFor(() => host.Page is LoginPage);
            Act(host, "tap", "Button \"Guest Survey\"");
            host.WaitFor(() => host.Page is GuestVisitorSurveyPage);
            Act(host, "tap", "Button \"Take Survey\"");
            host.WaitFor(() => host.Page is SubOfflineSurveyPage);
            // A check item is ticked by tapping its row's grid: the first is "Fever or chills".
            Act(host, "tap", "Grid", null, 1);
            Act(host, "tap", "Button \"Next\"");
            Act(host, "tap", "Button \"No\"");

            host.WaitFor(() => host.Page is OfflineSurveyStatusPage);
            string status = host.Run("show");
            Assert.Contains("Guest Daily Screening", status);
            Assert.Contains("Remain at Home", status);
            Act(host, "tap", "Button \"Back to Login\"");
            host.WaitFor(() => host.Page is LoginPage);
        }

        /// <summary>
        /// A question with check items needs one ticked; "None of the above" clears the others.
        /// </summary>
        [Fact]
        public void OfflineSurveyNeedsAnOptionAndNoneOfTheAboveStandsAlone()
        {
            using var host = new AppHost();
            host.WaitFor(() => host.Page is LoginPage);
            Act(host, "tap", "Button \"Guest Survey\"");
            Act(host, "tap", "Button \"Take Survey\"");
            host.WaitFor(() => host.Page is SubOfflineSurveyPage);

            Act(host, "tap", "Button \"Next\"");
            AssertAlert(host, "Please select at least one option.");
            // Fever or chills, New cough, then None of the above (rows 1, 2 and 4).
            Act(host, "tap", "Grid", null, 1);
            Act(host, "tap", "Grid", null, 2);
            Act(host, "tap", "Grid", null, 4);
            string screen = host.Run("show");
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "CheckBox = checked"));
            Act(host, "tap", "Button \"Next\"");
            Act(host, "tap", "Button \"No\"");
            host.WaitFor(() => host.Page is OfflineSurveyStatusPage);
            Assert.Contains("Go to Work", host.Run("show"));
        }

        /// <summary>
        /// During a maintenance window the app opens on the maintenance notice; checking the
        /// status once it is over starts the app again.
        /// </summary>
        [Fact]
        public void MaintenanceNoticeGivesWayWhenTheMaintenanceIsOver()
        {
            var maintenance = _fixture.Server.State.Settings.Maintenance;
            maintenance.MobAppMaintenanceModeOn = true;
            try
            {
                using var host = new AppHost();
                host.WaitFor(() => host.Page is OfflineSurveyHomePage && host.Run("show").Contains("The site is down for maintenance from"));
                Assert.Contains("You can take the offline survey meanwhile.", host.Screen);

                maintenance.MobAppMaintenanceModeOn = false;
                Act(host, "tap", "Button \"Check current system status\"");
                host.WaitFor(() => host.Page is LoginPage);
            }
            finally
            {
                maintenance.MobAppMaintenanceModeOn = false;
            }
        }
    }
}
