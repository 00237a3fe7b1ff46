using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RenlaVik.Resx;
using RenlaVik.ViewModels;
using RenlaVik.ViewModels.Testing;
using RenlaVik.ViewModels.WorkMatters.OrderTests;
using RenlaVik.Views;
using RenlaVik.Views.Testing;
using RenlaVik.Views.WorkMatters.OrderTests;
using Xunit;

namespace RenlaVik.Tests
{
    /// <summary>
    /// Test results and a new test kit, and the order and attestation, typed at the screen of the app as the host starts it,
    /// against the stand-in server, by the seeded user jdoe.
    /// </summary>
    [Collection(StandInServerCollection.Name)]
    public class TestingOrderJobTests
    {
        private readonly StandInServerFixture _fixture;

        public TestingOrderJobTests(StandInServerFixture fixture)
        {
            _fixture = fixture;
        }

        #region Testing
        /// <summary>
        /// The results tab lists the user's results; a tapped result's PDF is saved in the cache
        /// folder and handed to the device's viewer.
        /// </summary>
        [Fact]
        public void TestResultsListAndAResultsDocumentOpens()
        {
            using (var host = SignedIn())
            {
                host.Run("tap " + Number(host, "Testing"));
                Shows(host, "Item \"");
                Assert.Contains("Rapid antigen | Test Date | 03/11/2024 | Result | Negative", host.Screen);

                host.Run("tap " + Number(host, "PCR saliva"));
                host.WaitFor(() => host.Output.Contains("Opened by another app: Launcher: file"));
                var file = Regex.Match(host.Output, @"Launcher: file (\S+TestResult_5001\.pdf)").Groups[1].Value;
                Assert.StartsWith("%PDF", File.ReadAllText(file));
            }
        }

        /// <summary>
        /// The new test tab lists the kits; after the consent, the form refuses an empty first name
        /// and a zip code that is no number, then registers the kit and shows its testing key, which
        /// the list then holds first; a second kit registered in the same visit is listed too, and
        /// each kit once.
        /// </summary>
        [Fact]
        public void NewTestKitIsRegisteredAndItsKeyListed()
        {
            KeepingJdoe(() =>
            {
                using (var host = SignedIn())
                {
                    host.Run("tap " + Number(host, "Testing"));
                    Shows(host, AppResources.Take_New_Test);
                    host.Run("tap " + Number(host, AppResources.Take_New_Test));
                    Shows(host, "TK-3F9A21C7");
                    OpenNewTestForm(host);
                    Assert.Contains("Entry \"" + AppResources.First_Name + "\" = \"Jane\"", host.Screen);

                    host.Run("type " + Number(host, AppResources.First_Name) + " ");
                    Assert.Equal(AppResources.FirstName_Required, SignInJobTests.Alert(host, "tap " + Number(host, AppResources.submit)));
                    host.Run("type " + Number(host, AppResources.First_Name) + " Jane");
                    host.Run("type " + Number(host, AppResources.Zip_Code) + " 92I01");
                    Assert.Equal(AppResources.Invalid_Zipcode, SignInJobTests.Alert(host, "tap " + Number(host, AppResources.submit)));
                    host.Run("type " + Number(host, AppResources.Zip_Code) + " 92101");

                    var message = SignInJobTests.Alert(host, "tap " + Number(host, AppResources.submit));
                    var key = Regex.Match(message, "TK-[0-9A-F]{8}").Value;
                    Assert.Equal(AppResources.Test_added_successfully_Your_testing_reference_key_is + " " + key, message);
                    Shows(host, key);
                    Assert.Equal(key, _fixture.Server.State.FindUser("jdoe").Tests[0].TestingKey);

                    OpenNewTestForm(host);
                    var second = Regex.Match(SignInJobTests.Alert(host, "tap " + Number(host, AppResources.submit)), "TK-[0-9A-F]{8}").Value;
                    Shows(host, second);
                    Assert.Single(Regex.Matches(host.Screen, key));
                    Assert.Single(Regex.Matches(host.Screen, second));
                }
            });
        }
        #endregion

        #region Attestation and orders
        /// <summary>
        /// Over the remaining quantity and without a street address the order is refused; an order
        /// of one kit is placed, and the form opened again shows one kit less to order.
        /// </summary>
        [Fact]
        public void OrderIsPlacedAndTheRemainingQuantityFalls()
        {
            KeepingJdoe(() =>
            {
                using (var host = SignedIn())
                {
                    int remaining = OpenOrderPage(host);
                    host.Run("type " + Number(host, "Cost center") + " CC-100");
                    host.Run("type " + Number(host, AppResources.Test_Kit_Quantity) + " " + (remaining + 1));
                    Assert.Equal(AppResources.You_cannot_place_order_for_more_than + " " + remaining + " " + AppResources.Test_Kit_s,
                        SignInJobTests.Alert(host, "tap " + Number(host, AppResources.submit)));
                    host.Run("type " + Number(host, AppResources.Test_Kit_Quantity) + " 1");
                    host.Run("type " + Number(host, AppResources.Address) + " ");
                    Assert.Equal(AppResources.Street_Address_is_required, SignInJobTests.Alert(host, "tap " + Number(host, AppResources.submit)));
                    host.Run("type " + Number(host, AppResources.Address) + " 12 Harbor Street");

                    Assert.Equal(AppResources.Order_placed_successfully, SignInJobTests.Alert(host, "tap " + Number(host, AppResources.submit)));
                    host.WaitFor(() => host.Page is MenuPage);
                    Assert.Equal(remaining - 1, OpenOrderPage(host));
                }
            });
        }

        /// <summary>
        /// The attestation tile opens the overlay; unchecked it is refused, checked it is submitted,
        /// and the menu, rebuilt and on the next start, no longer offers it.
        /// </summary>
        [Fact]
        public void AttestationIsSubmittedAndNoLongerAsked()
        {
            KeepingJdoe(() =>
            {
                using (var host = SignedIn())
                {
                    host.Run("tap " + Number(host, AppResources.Attestation));
                    Shows(host, AppResources.I_attest_for_the_last);
                    Assert.Equal(AppResources.Please_accept_the_consent_by_checking_the_box, SignInJobTests.Alert(host, "tap " + Number(host, AppResources.submit)));
                    host.Run("tap " + Number(host, "CheckBox"));
                    Assert.Equal(AppResources.You_have_successfully_submitted_your_attestation, SignInJobTests.Alert(host, "tap " + Number(host, AppResources.submit)));
                    WaitForMenu(host);
                    Assert.DoesNotContain(AppResources.Attestation, host.Screen);
                }
                using (var host = AppHost.Started())
                {
                    WaitForMenu(host);
                    Assert.DoesNotContain(AppResources.Attestation, host.Screen);
                    Assert.Contains(AppResources.Order, host.Screen);
                }
                Assert.Single(_fixture.Server.State.FindUser("jdoe").Attestations);
            });
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Runs the job, then gives jdoe back the kits, details, orders, attestations and
        /// notifications the seed gave, as the other tests expect them.
        /// </summary>
        private void KeepingJdoe(Action job)
        {
            var user = _fixture.Server.State.FindUser("jdoe");
            var tests = user.Tests.ToList();
            var demographic = user.Demographic;
            var orders = user.Orders.ToList();
            var attestations = user.Attestations.ToList();
            var notifications = user.Notifications.ToList();
            try
            {
                job();
            }
            finally
            {
                user.Tests = tests;
                user.Demographic = demographic;
                user.Orders = orders;
                user.Attestations = attestations;
                user.Notifications = notifications;
            }
        }

        /// <summary>
        /// A fresh install signed in as jdoe, on the menu with its tiles.
        /// </summary>
        private static AppHost SignedIn()
        {
            var host = AppHost.Installed();
            SignInJobTests.LogIn(host, "jdoe", "Welcome#2024");
            return host;
        }

        /// <summary>
        /// Waits for the menu with its tiles built (again, after the attestation), and shows it.
        /// </summary>
        private static void WaitForMenu(AppHost host)
        {
            host.WaitFor(() => host.Page is MenuPage menu && ((MenuViewModel)menu.BindingContext).TileItems != null && !((MenuViewModel)menu.BindingContext).IsPageBusy);
            host.Run("show");
        }

        /// <summary>
        /// From the new test tab: adds a test, accepts the consent and waits for the form with its
        /// lists loaded, and shows it.
        /// </summary>
        private static void OpenNewTestForm(AppHost host)
        {
            host.Run("tap " + Number(host, AppResources.Add_new_test));
            host.WaitFor(() => host.Page is TestingResultConsentPage && !((TakeNewTestConsentViewModel)host.Page.BindingContext).IsPageBusy);
            host.Run("show");
            host.Run("tap " + Number(host, AppResources.Accept));
            host.WaitFor(() => host.Page is TestResultDemographicPage page && ((TakeNewTestDemographicViewModel)page.BindingContext).TimeZonesList != null
                && ((TakeNewTestDemographicViewModel)page.BindingContext).Counties != null);
            host.Run("show");
        }

        /// <summary>
        /// Opens the order form from the menu and gives the quantity it says is left to order.
        /// </summary>
        private static int OpenOrderPage(AppHost host)
        {
            host.Run("show");
            host.Run("tap " + Number(host, AppResources.Order));
            host.WaitFor(() => host.Page is PlaceOrderPage page && !((PlaceOrderViewModel)page.BindingContext).IsPageBusy);
            host.Run("show");
            return int.Parse(Regex.Match(host.Screen, Regex.Escape(AppResources.Test_kits_left_to_order) + @" (\d+) /").Groups[1].Value);
        }

        /// <summary>
        /// The number of the element on the screen whose line, or the line after it (a tile's
        /// title), holds the text.
        /// </summary>
        private static int Number(AppHost host, string text)
        {
            var lines = host.Screen.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                var match = Regex.Match(lines[i], @"^\s*\[(\d+)\]");
                if (match.Success && (lines[i].Contains(text) || (i + 1 < lines.Length && !lines[i + 1].TrimStart().StartsWith("[") && lines[i + 1].Trim() == text)))
                {
                    return int.Parse(match.Groups[1].Value);
                }
            }
            throw new InvalidOperationException("No element \"" + text + "\" on the screen:\n" + host.Screen);
        }

        /// <summary>
        /// Waits until the screen, shown again, holds the text (a change on the page shown, which
        /// the screen does not print by itself).
        /// </summary>
        private static void Shows(AppHost host, string text)
        {
            host.WaitFor(() => host.Run("show").Contains(text));
        }
        #endregion
    }
}
