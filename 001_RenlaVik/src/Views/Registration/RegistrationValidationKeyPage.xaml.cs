using RenlaVik.Helpers;
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.ViewModels.Registration;
using Xamarin.Forms;

namespace RenlaVik.Views.Registration
{
    public partial class RegistrationValidationKeyPage : BaseContentPage
    {
        public RegistrationValidationKeyPage(RegistrationDataModel registrationData)
        {
            InitializeComponent();
            BindingContext = new RegistrationValidationKeyViewModel(registrationData);
        }

        /// <summary>
        /// A link in the consent text opens outside the app; the web view keeps the consent.
        /// </summary>
        async void WebOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (await UtilityHelper.LoadLinkFromHTMLAsync(e.Url))
            {
                e.Cancel = true;
            }
        }
    }
}
