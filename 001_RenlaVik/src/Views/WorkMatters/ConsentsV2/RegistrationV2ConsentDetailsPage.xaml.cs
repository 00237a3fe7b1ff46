using System;
using Xamarin.Forms;
using RenlaVik.Models;
using RenlaVik.ViewModels.WorkMatters.ConsentsV2;
using RenlaVik.Helpers;

namespace RenlaVik.Views.WorkMatters.ConsentsV2
{
    public partial class RegistrationV2ConsentDetailsPage : BaseContentPage
    {
        public RegistrationV2ConsentDetailsPage(RegistrationConsentModel consent)
        {
            InitializeComponent();

            // Every binding on the page (title, HTML source, check box states, commands) is
            // resolved against this view model built from the given consent.
            BindingContext = new RegistrationV2ConsentDetailsViewModel(consent);
        }

        /// <summary>
        /// Hands a link from the consent text to the link helper and cancels the navigation when the helper opened it.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Navigation arguments.</param>
        public async void WebOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Navigation is cancelled only when the helper reports it opened the link; otherwise
            // it is left unchanged.
            if (await UtilityHelper.LoadLinkFromHTMLAsync(e.Url))
            {
                e.Cancel = true;
            }
        }
    }
}
