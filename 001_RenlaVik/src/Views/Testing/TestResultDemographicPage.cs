using RenlaVik.ViewModels.Testing;

namespace RenlaVik.Views.Testing
{
    /// <summary>
    /// The details a new test kit is registered with, reached from the accepted testing consent
    /// (TestingResultConsentPage): the testing demographics form with no registration behind it.
    /// </summary>
    public class TestResultDemographicPage : TestingDemographicPage
    {
        public TestResultDemographicPage() : base(null)
        {
        }

        /// <summary>
        /// Back leaves the form as its cancel does, past the consent page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as TakeNewTestDemographicViewModel).ExecuteOnCancelClick();
            return true;
        }
    }
}
