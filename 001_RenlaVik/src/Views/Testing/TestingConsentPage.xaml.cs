/*
 * Shows the testing consent screen bound to a view model built from the registration data, routes
 * web view link taps through a helper, and blocks the hardware back button.
 */
using RenlaVik.Helpers;
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.ViewModels.Testing;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.Views.Testing
{
    public partial class TestingConsentPage : BaseContentPage
    {
        public TestingConsentPage(RegistrationDataModel registrationData)
        {
            InitializeComponent();
            BindingContext = new TestingConsentViewModel(registrationData);
        }

        /// <summary>
        /// When the helper reports it loaded the URL, the web view's own navigation is cancelled.
        /// </summary>
        async private void WebOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (await UtilityHelper.LoadLinkFromHTMLAsync(e.Url))
                e.Cancel = true;
        }

        protected override bool OnBackButtonPressed()
        {
            //Disable Hardware back button default function
            return true;
        }
    }
}
