/*
 * Drives the app through its screens with an AppHost that prints the screen on "show" and takes
 * text commands, then checks the user records kept in the fixture server's State. Act finds a
 * numbered element by its label in the printed screen and sends a verb with that number.
 * AssertAlert waits for an open question, checks its text and answers OK. The constructor resets
 * preferences and AdminSettings.User, so each test starts at the login page. Tests in the xUnit
 * collection share one server and do not run in parallel, so a test that changes server data puts
 * it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.WorkMatters;
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.Settings;
using RenlaVik.ViewModels;
using RenlaVik.ViewModels.Registration;
using RenlaVik.ViewModels.Testing;
using RenlaVik.ViewModels.WorkMatters.ConsentsV2;
using RenlaVik.Views;
using RenlaVik.Views.Registration;
using RenlaVik.Views.Testing;
using RenlaVik.Views.WorkMatters.ConsentsV2;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace RenlaVik.Tests
{
    /// <summary>
    /// Registration, consents after sign-in and the testing consent with its demographics, typed at the screen against the stand-in server; then the rules the
    /// registration pages keep.
    /// </summary>
    [Collection(StandInServerCollection.Name)]
    public class RegistrationTests
    {
        /// <summary>
        /// Shared by every test in the collection; its Server.State holds the users, consent
        /// statuses, security questions and sent emails that the asserts read.
        /// </summary>
        private readonly StandInServerFixture _fixture;

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// </summary>
        public RegistrationTests(StandInServerFixture fixture)
        {
            _fixture = fixture;
            // No user is remembered from another test: the app starts on the login page.
            PreferencesHelper.ClearAll();
            AdminSettings.User = null;
        }

        #region Jobs
        [Fact]
        public void UserRegistersWithTheOldConsentFormatThenSignsIn()
        {
            using var host = new AppHost();
            // Only the user name is typed; for asmith the app goes on to the old format's
            // registration key page instead of asking for a password.
            StartSignIn(host, "asmith");
            host.WaitFor(() => host.Page is RegistrationValidationKeyPage);
            Act(host, "type", "Entry \"Enter registration key\"", "NORTHWIND-2024");
            Act(host, "tap", "CheckBox");
            Act(host, "tap", "Button \"Submit\"");

            // The wait also needs the consent's web view to be shown, so the tap is sent only
            // after the page has loaded its content.
            host.WaitFor(() => host.Page is TestingConsentPage && ((TestingConsentViewModel)host.Page.BindingContext).WebViewVisible);
            Act(host, "tap", "Button \"Remind me later\"");
            // Deferring leaves consent 12 without a status, which the last assert checks as a
            // missing key.
            ChooseImagePasswordAndQuestions(host, "Spring#2025");

            Act(host, "tap", "Button \"Back to Login\"");
            SignIn(host, "asmith", "Spring#2025");
            // The testing consent left for later is asked again after sign-in.
            host.WaitFor(() => host.Page is TestingConsentPage);

            var user = _fixture.Server.State.FindUser("asmith");
            Assert.True(user.CheckPassword("Spring#2025"));
            // The helper taps the first image in the list, and that image is stored as this path.
            Assert.Equal("assets/images/sitekey/site-img01.jpg", user.SiteKey);
            // Ticking the box on the key page records both the legal agreement and consent 11 as
            // Accept.
            Assert.True(user.Legal_agreement);
            Assert.Equal("Accept", user.ConsentStatuses[11]);
            Assert.False(user.ConsentStatuses.ContainsKey(12));
        }

        [Fact]
        public void UserRegistersWithTheNewConsentFormatThenSignsIn()
        {
            using var host = new AppHost();
            StartSignIn(host, "bnguyen");
            host.WaitFor(() => host.Page is RegistrationV2ValidationKeyPage);
            Act(host, "type", "Entry \"Enter registration key\"", "CONTOSO-5521");

            // Statuses follow list order: the asserts below expect 21 accepted, 22 left for later
            // with no key, and 23 declined.
            MarkConsents(host, "Accept", "Remind me later", "Decline");
            Act(host, "tap", "Button \"Submit\"");
            ChooseImagePasswordAndQuestions(host, "Harbor#77x");

            Act(host, "tap", "Button \"Back to Login\"");
            SignIn(host, "bnguyen", "Harbor#77x");
            // The testing consent left for later is asked again after sign-in.
            host.WaitFor(() => host.Page is RegistrationV2ConsentPage && ((RegistrationV2ConsentViewModel)host.Page.BindingContext).RegistrationConsentModelsList?.Count == 1);

            var user = _fixture.Server.State.FindUser("bnguyen");
            Assert.True(user.CheckPassword("Harbor#77x"));
            Assert.Equal("Accept", user.ConsentStatuses[21]);
            Assert.Equal("Decline", user.ConsentStatuses[23]);
            Assert.False(user.ConsentStatuses.ContainsKey(22));
            // Declining sends a mail that holds the user's address and the consent's id, type and
            // status.
            Assert.Contains(_fixture.Server.State.SentEmails, mail => mail.Contains("bao.nguyen@contoso.example") && mail.Contains("consent 23 (type 3): Decline"));
        }

        [Fact]
        public void ConsentsAreAskedAfterSignIn()
        {
            using var host = new AppHost();
            // dpatel is already registered, so the password sign-in leads straight to the list of
            // three consents.
            SignIn(host, "dpatel", "Welcome#2024");
            MarkConsents(host, "Accept", "Remind me later", "Accept");
            Act(host, "tap", "Button \"Submit\"");
            host.WaitFor(() => host.Page is MenuPage);

            var user = _fixture.Server.State.FindUser("dpatel");
            Assert.Equal("Accept", user.ConsentStatuses[21]);
            Assert.Equal("Accept", user.ConsentStatuses[23]);
            Assert.False(user.ConsentStatuses.ContainsKey(22));
        }

        [Fact]
        public void TestingConsentIsAcceptedWithTheTestingDemographics()
        {
            using var host = new AppHost();
            SignIn(host, "ekim", "Welcome#2024");
            host.WaitFor(() => host.Page is TestingConsentPage && ((TestingConsentViewModel)host.Page.BindingContext).WebViewVisible);
            Act(host, "tap", "Button \"Accept\"");

            // The city count check waits until the cities have loaded, so picking "Los Angeles"
            // below can find its entry.
            host.WaitFor(() => host.Page is TestingDemographicPage && ((TakeNewTestDemographicViewModel)host.Page.BindingContext).Cities?.Count > 1);
            // The date is given as year-month-day and comes back as the stored Dob.
            Act(host, "pick", "DatePicker", "1991-03-08");
            Act(host, "pick", "Picker \"Select race\"", "Asian");
            Act(host, "pick", "Picker \"Select ethnicity\"", "Unknown");
            Act(host, "pick", "Picker \"Select city\"", "Los Angeles");
            Act(host, "pick", "Picker \"Select county\"", "Los Angeles County");
            Act(host, "type", "Entry \"Zip code\"", "90012");
            Act(host, "tap", "Button \"Submit\"");
            host.WaitFor(() => host.Page is MenuPage);

            var user = _fixture.Server.State.FindUser("ekim");
            Assert.Equal("Accept", user.ConsentStatuses[12]);
            Assert.Equal("90012", user.Demographic.ZipCode);
            Assert.Equal(new DateTime(1991, 3, 8), user.Demographic.Dob);
            // The race picked by its label is stored as the code the server keeps, not as the
            // label.
            Assert.Equal("2028-9", user.Demographic.Race);
        }
        #endregion

        #region Rules and error paths
        /// <summary>
        /// The old format's consent after sign-in: the box must be ticked; signing it records the
        /// legal agreement, so the next sign-in goes straight on.
        /// </summary>
        [Fact]
        public void SignedConsentIsNotAskedAgain()
        {
            using (var host = new AppHost())
            {
                SignIn(host, "cwong", "Welcome#2024");
                host.WaitFor(() => host.Page is RegistrationValidationKeyPage);
                // Submitting with the box unticked only raises the alert; the page stays so the
                // box can still be ticked.
                Act(host, "tap", "Button \"Submit\"");
                AssertAlert(host, "Please accept the consent by selecting the checkbox below.");
                Act(host, "tap", "CheckBox");
                Act(host, "tap", "Button \"Submit\"");
                host.WaitFor(() => host.Page is TestingConsentPage && ((TestingConsentViewModel)host.Page.BindingContext).WebViewVisible);
                // Deny records consent 12 as Decline, which is checked once the host is disposed.
                Act(host, "tap", "Button \"Deny\"");
                host.WaitFor(() => host.Page is MenuPage);
            }
            Assert.Equal("Decline", _fixture.Server.State.FindUser("cwong").ConsentStatuses[12]);

            // Clearing preferences again means only the server's record can skip the key page and
            // the testing consent, so reaching the menu directly proves both were kept.
            PreferencesHelper.ClearAll();
            using (var host = new AppHost())
            {
                SignIn(host, "cwong", "Welcome#2024");
                host.WaitFor(() => host.Page is MenuPage);
            }
        }

        [Fact]
        public void ValidationKeyPageRefusesAnEmptyOrWrongKeyAndAnUncheckedBox()
        {
            using var host = new AppHost();
            // Show builds the page from a prepared registration model, skipping the sign-in flow.
            Show(host, () => new RegistrationValidationKeyPage(Registration("asmith", false)));
            host.WaitFor(() => ((RegistrationValidationKeyViewModel)host.Page.BindingContext).WebViewVisible);

            // The checks run in this order: an empty key first, then the unticked box, and only
            // then the key itself against the server.
            Act(host, "tap", "Button \"Submit\"");
            AssertAlert(host, "Enter registration key");
            // This key is not accepted for asmith, so the third submit reaches the server check
            // and fails there.
            Act(host, "type", "Entry \"Enter registration key\"", "CONTOSO-5521");
            Act(host, "tap", "Button \"Submit\"");
            AssertAlert(host, "Please accept the consent by selecting the checkbox below.");
            Act(host, "tap", "CheckBox");
            Act(host, "tap", "Button \"Submit\"");
            AssertAlert(host, "Invalid registration key.");
            Assert.IsType<RegistrationValidationKeyPage>(host.Page);
        }

        [Fact]
        public void SiteImageIsRequired()
        {
            using var host = new AppHost();
            Show(host, () => new RegistrationSiteKeyPage(Registration("asmith", false)));
            // No image was tapped before Submit.
            Act(host, "tap", "Button \"Submit\"");
            AssertAlert(host, "Site image is required.");
            Assert.IsType<RegistrationSiteKeyPage>(host.Page);
        }

        [Fact]
        public void PasswordMustKeepTheRulesAndBeTypedTwice()
        {
            using var host = new AppHost();
            Show(host, () => new RegistrationPasswordPage(Registration("asmith", false)));
            // "Sh#rt1" has 6 characters. "Much#Too#Long#Password1" has 23, so it fails the upper
            // limit of 20.
            TypePasswords(host, "Sh#rt1", "Sh#rt1");
            AssertAlert(host, "The password must have at least 8 characters.");
            TypePasswords(host, "Much#Too#Long#Password1", "Much#Too#Long#Password1");
            AssertAlert(host, "The password must have at most 20 characters.");
            // One password has no capital and the next has no special character; both fail with
            // the same message.
            TypePasswords(host, "nocapitals#1", "nocapitals#1");
            AssertAlert(host, "The password needs an upper case letter, a lower case letter, a number and a special character.");
            TypePasswords(host, "NoSpecial12", "NoSpecial12");
            AssertAlert(host, "The password needs an upper case letter, a lower case letter, a number and a special character.");
            // Both passwords keep every rule, so only the match check can fail.
            TypePasswords(host, "Spring#2025", "Spring#2024");
            AssertAlert(host, "The passwords do not match.");
            Assert.IsType<RegistrationPasswordPage>(host.Page);
        }

        /// <summary>
        /// A question's list leaves out the questions the other two use; every answer is needed.
        /// </summary>
        [Fact]
        public void SecurityQuestionsAreDistinctAndAllAnswered()
        {
            using var host = new AppHost();
            Show(host, () => new RegistrationQuestionsPage(Registration("asmith", false)));
            var questions = (RegistrationQuestionsViewModel)host.Page.BindingContext;
            // Question3 is set last once the questions load, so waiting on it means all three are
            // ready.
            host.WaitFor(() => questions.Question3 != null);

            // Tapping a question opens its picker.
            Act(host, "tap", "Label \"" + questions.Question2 + "\"");
            // Here host.Question holds the picker's options rather than an alert.
            host.WaitFor(() => host.Question != null);
            // DoesNotContain on a string checks for a substring, so neither of the other two
            // questions may appear among the options.
            Assert.DoesNotContain(questions.Question1, host.Question);
            Assert.DoesNotContain(questions.Question3, host.Question);
            Assert.Equal(4, questions.QuestionList.Count);
            // "answer" with an option's text picks it, and the view model's Question2 takes the
            // chosen text.
            host.Run("answer What was the make of your first car?");
            Assert.Equal("What was the make of your first car?", questions.Question2);

            // An answer of only spaces counts as unanswered.
            SubmitAnswers(host, "Rex", "  ", "Blue");
            AssertAlert(host, "Please answer all questions.");
            Assert.IsType<RegistrationQuestionsPage>(host.Page);
        }

        /// <summary>
        /// With no questions loaded, three answers are refused with an alert; the app goes on.
        /// </summary>
        [Fact]
        public void AnswersWithoutLoadedQuestionsAreRefused()
        {
            // The server's list is shared by the collection, so it is saved and put back in
            // finally even when an assert fails.
            var questions = _fixture.Server.State.SecurityQuestions;
            _fixture.Server.State.SecurityQuestions = new List<QuestionModel>();
            try
            {
                using var host = new AppHost();
                Show(host, () => new RegistrationQuestionsPage(Registration("asmith", false)));
                // Loading an empty list raises this alert first; it must be answered before the
                // answers can be typed.
                AssertAlert(host, "No data found.");
                SubmitAnswers(host, "Rex", "Springfield", "Blue");
                AssertAlert(host, "Registration failed. Please try again.");
                Assert.IsType<RegistrationQuestionsPage>(host.Page);
            }
            finally
            {
                _fixture.Server.State.SecurityQuestions = questions;
            }
        }

        [Fact]
        public void EveryConsentNeedsAStatus()
        {
            using var host = new AppHost();
            // True selects the new consent format, whose consent list page is shown.
            var registration = Registration("bnguyen", true);
            Show(host, () => new RegistrationV2ConsentPage(registration));
            // Any loaded list will do; Submit is tapped with no consent marked.
            host.WaitFor(() => ((RegistrationV2ConsentViewModel)host.Page.BindingContext).RegistrationConsentModelsList != null);
            Act(host, "tap", "Button \"Submit\"");
            AssertAlert(host, "Please mark your status for all the consents to proceed.");
            Assert.IsType<RegistrationV2ConsentPage>(host.Page);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Runs "verb N [text]" on the nth element whose screen line holds label.
        /// </summary>
        internal static void Act(AppHost host, string verb, string label, string text = null, int nth = 1)
        {
            // Each element in the printed screen starts with its number in brackets, such as "[7]
            // Button \"Submit\"".
            string screen = host.Run("show");
            // The label may sit anywhere after the number on the same line, so a bare
            // "StackLayout" matches every line that holds that word.
            var found = Regex.Matches(screen, @"\[(\d+)\] [^\n]*" + Regex.Escape(label));
            Assert.True(found.Count >= nth, label + " is not on the screen:\n" + screen);
            // With the line above, a verb of "type", number 7 and text "Rex" sends "type 7 Rex".
            // The nth value counts matches from 1.
            host.Run(verb + " " + found[nth - 1].Groups[1].Value + (text == null ? "" : " " + text));
        }

        internal static void AssertAlert(AppHost host, string message)
        {
            // Waiting first keeps the check from running before the alert appears. Answering OK
            // closes it so later actions reach the page.
            host.WaitFor(() => host.Question != null);
            Assert.Contains(message, host.Question);
            host.Run("answer OK");
        }

        /// <summary>
        /// Shows a page as the app's main page, as the page before it would.
        /// </summary>
        private static void Show(AppHost host, Func<Page> page)
        {
            // The login page shows that startup navigation is done, so that navigation cannot
            // later replace the page set here.
            host.WaitFor(() => host.Page is LoginPage);
            // The page comes from a factory so it is built inside the main-thread callback
            // together with the assignment.
            MainThread.BeginInvokeOnMainThread(() => Application.Current.MainPage = new NavigationPage(page()));
            // The call is queued, so this waits until the new page is actually shown.
            host.WaitFor(() => !(host.Page is LoginPage));
        }

        private static RegistrationDataModel Registration(string userName, bool newConsentFormat)
        {
            // NewConsentFormat decides which set of consent pages the registration flow uses.
            return new RegistrationDataModel
            {
                IsRegistration = true,
                RegisterUser = new RegisterUser { UserName = userName, CountryCode = "US", Continent = "NA" },
                UserConsentSettings = new UserConsentSettingsModel { NewConsentFormat = newConsentFormat }
            };
        }

        private static void StartSignIn(AppHost host, string userName)
        {
            host.WaitFor(() => host.Page is LoginPage);
            // Nothing else is typed; the app itself picks the next page for that name.
            Act(host, "type", "Entry \"User name\"", userName);
        }

        private static void SignIn(AppHost host, string userName, string password)
        {
            StartSignIn(host, userName);
            // The password entry appears only once the name has been accepted, so typing before
            // that would find no entry.
            host.WaitFor(() => host.Page.BindingContext is LoginViewModel login && login.IsPasswordEntryVisible);
            Act(host, "type", "Entry \"Enter password\"", password);
        }

        /// <summary>
        /// Types the three answers in order and taps Submit.
        /// </summary>
        private static void SubmitAnswers(AppHost host, params string[] answers)
        {
            for (int i = 0; i < answers.Length; i++)
            {
                // Passing i + 1 fills the "Your answer" entries in screen order. Passing fewer
                // answers leaves the remaining entries empty.
                Act(host, "type", "Entry \"Your answer\"", answers[i], i + 1);
            }
            Act(host, "tap", "Button \"Submit\"");
        }

        private static void TypePasswords(AppHost host, string password, string confirmation)
        {
            Act(host, "type", "Entry \"Enter password\"", password);
            Act(host, "type", "Entry \"Confirm password\"", confirmation);
            Act(host, "tap", "Button \"Submit\"");
        }

        /// <summary>
        /// Opens each consent of the list in turn and marks it.
        /// </summary>
        private static void MarkConsents(AppHost host, params string[] statuses)
        {
            // Waiting until the list count equals the number of statuses lets each status stand
            // for one consent, in order.
            host.WaitFor(() => host.Page is RegistrationV2ConsentPage && ((RegistrationV2ConsentViewModel)host.Page.BindingContext).RegistrationConsentModelsList?.Count == statuses.Length);
            for (int i = 0; i < statuses.Length; i++)
            {
                // The nth StackLayout line on the list screen is taken as the nth consent.
                Act(host, "tap", "StackLayout", null, i + 1);
                host.WaitFor(() => host.Page is RegistrationV2ConsentDetailsPage && host.Run("show").Contains("WebView"));
                // The status's box sits in the StackLayout printed above its text.
                string[] lines = host.Run("show").Split('\n');
                // If no line equals the status, at is -1 and Enumerable.Range throws on the
                // negative count.
                int at = Array.FindIndex(lines, line => line.Trim() == statuses[i]);
                string box = Enumerable.Range(0, at).Reverse().Select(j => Regex.Match(lines[j], @"\[(\d+)\] StackLayout")).First(m => m.Success).Groups[1].Value;
                host.Run("tap " + box);
                Act(host, "tap", "Button \"Submit\"");
                // A decline may open a confirmation. It is answered only if it is already open
                // right after the tap, because there is no wait here.
                if (statuses[i] == "Decline" && host.Question != null)
                {
                    host.Run("answer Continue");
                }
                // Waiting for the list page again before the next round keeps the next StackLayout
                // lookup on the list screen.
                host.WaitFor(() => host.Page is RegistrationV2ConsentPage);
            }
        }

        /// <summary>
        /// The site image (the first), the password and three answers, up to the success page.
        /// </summary>
        private static void ChooseImagePasswordAndQuestions(AppHost host, string password)
        {
            host.WaitFor(() => host.Page is RegistrationSiteKeyPage);
            // Act's default nth of 1 takes the first image, which the first test expects to be
            // stored as site-img01.
            Act(host, "tap", "SiteKeyListItemView");
            Act(host, "tap", "Button \"Submit\"");
            host.WaitFor(() => host.Page is RegistrationPasswordPage);
            TypePasswords(host, password, password);
            host.WaitFor(() => host.Page is RegistrationQuestionsPage && ((RegistrationQuestionsViewModel)host.Page.BindingContext).Question3 != null);
            SubmitAnswers(host, "Rex", "Springfield", "Blue");
            // The page name is used with its spelling as it stands.
            host.WaitFor(() => host.Page is RegistrationSucessPage);
        }
        #endregion
    }
}
