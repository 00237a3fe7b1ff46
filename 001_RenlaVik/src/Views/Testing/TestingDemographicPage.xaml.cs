using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.ViewModels.Testing;

namespace RenlaVik.Views.Testing
{
    /// <summary>
    /// The testing demographics asked after a testing consent is accepted; the form is the one of
    /// a new test (TakeNewTestDemographicViewModel), saved for the consent's user.
    /// </summary>
    public partial class TestingDemographicPage : BaseContentPage
    {
        public TestingDemographicPage(RegistrationDataModel registrationData)
        {
            InitializeComponent();
            BindingContext = new TakeNewTestDemographicViewModel(registrationData);
        }

        /// <summary>
        /// The accepted consent waits for these details: back does not leave the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
