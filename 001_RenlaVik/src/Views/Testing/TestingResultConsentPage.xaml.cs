/*
 * Binds the page to a TakeNewTestConsentViewModel and routes link taps in the embedded HTML
 * through UtilityHelper, blocking the web view's own navigation when the helper accepts the URL.
 */
using System;
using RenlaVik.Helpers;
using RenlaVik.ViewModels.Testing;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace RenlaVik.Views.Testing
{
    public partial class TestingResultConsentPage : BaseContentPage
    {
        public TestingResultConsentPage()
        {
            InitializeComponent();

            BindingContext = new TakeNewTestConsentViewModel();
        }

        // Load link click on HTML string
        async void WebOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Excute if link was clicked
            if (await UtilityHelper.LoadLinkFromHTMLAsync(e.Url))
            {
                // Cancelling when the helper returns true keeps the web view on its current HTML
                // content.
                e.Cancel = true;
            }
        }
    }
}
