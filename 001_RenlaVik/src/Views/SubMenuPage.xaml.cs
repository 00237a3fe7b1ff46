/*
 * Shows a Xamarin.Forms page for one tile item, keeping the screen awake while the page is visible
 * and refreshing the notification badge from stored preferences each time it appears.
 */
using System;
using System.Net.Http.Headers;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using RenlaVik.Layout;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.ViewModels;
namespace RenlaVik.Views
{
    public partial class SubMenuPage : BaseContentPage
    {
        public SubMenuPage(TileItem tileItem)
        {
            InitializeComponent();
            // OnAppearing casts BindingContext back to SubMenuViewModel, so replacing it with
            // another type would throw there.
            BindingContext = new SubMenuViewModel(tileItem);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            DeviceDisplay.KeepScreenOn = true;
            var viewModel = (SubMenuViewModel)BindingContext;
            viewModel.IsNotificationVisible = PreferencesHelper.IsNotiBadgeVisible;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DeviceDisplay.KeepScreenOn = false;
            Console.WriteLine("ObraVoAp - SubMenuPage : OnDisappearing" + hybridWebView.Uri);
        }
        protected override bool OnBackButtonPressed()
        {
            AudioRecorderView.ResetOnBackButton();
            // Returning false lets the default back navigation continue after the recorder is
            // reset.
            return false;
        }
    }
}
