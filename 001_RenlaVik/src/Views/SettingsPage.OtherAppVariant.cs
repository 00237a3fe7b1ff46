/*
 * Sets up the settings page: after loading its layout, the constructor fills a language list with
 * English and Deutsch and binds the page to a new SettingsPageViewModel that points back to it.
 */
using System.Collections.Generic;
using RenlaVik.Elearning.Resources;
using RenlaVik.ViewModels;
using RenlaVik.Resx;
using RenlaVik.Services;
using Xamarin.Forms.Internals;
using RenlaVik.CustomControls;

namespace RenlaVik.Views
{
    public partial class SettingsPage : BaseContentPage
    {
        private List<string> PreferredLanguageListArr = new List<string>();
        public SettingsPage()
        {
            // Runs first, so the members declared in the page's markup exist before the list and
            // binding context are set.
            InitializeComponent();
            PreferredLanguageListArr.Add("English");
            PreferredLanguageListArr.Add("Deutsch");
            PreferredLanguageList = PreferredLanguageListArr;
            SettingsPageViewModel objSettingsPageViewModel = new SettingsPageViewModel();
            objSettingsPageViewModel.Page = this;
            BindingContext = objSettingsPageViewModel;
        }
    }
}
