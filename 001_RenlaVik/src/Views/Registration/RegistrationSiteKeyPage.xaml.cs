/*
 * Sets up the site-key registration page, binding it to a view model built from the registration
 * data, resetting that view model's state each time the page appears, and collecting the site-key
 * image views from the wrap layout.
 */
using System.Collections.Generic;
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.ViewModels.Registration;
using Xamarin.Forms;

namespace RenlaVik.Views.Registration
{
    public partial class RegistrationSiteKeyPage : BaseContentPage
    {
        public RegistrationSiteKeyPage(RegistrationDataModel registrationData)
        {
            InitializeComponent();
            // OnAppearing casts BindingContext to this view model type, so replacing it with
            // another type would make that cast fail.
            this.BindingContext = new RegistrationSiteKeyViewModel(registrationData);
        }

        /// <summary>
        /// Runs on every appearance, so the selected image index is set back to -1 each time, not
        /// just on first display.
        /// </summary>
        protected override void OnAppearing()
        {
            ((RegistrationSiteKeyViewModel)this.BindingContext).IsViewAppeared = true;
            ((RegistrationSiteKeyViewModel)this.BindingContext).SelectedSiteKeyImgIndex = -1;
        }

        /// <summary>
        /// Returns only the wrap layout's children that are SiteKeyListItemView, in child order; an
        /// empty list comes back when there are none.
        /// </summary>
        public List<SiteKeyListItemView> DisplayedSiteKeyImageItems()
        {
            var imageList = new List<SiteKeyListItemView>();

            if (siteKeyWrapLayout.Children.Count > 0)
            {
                foreach (var child in siteKeyWrapLayout.Children)
                    if (child is SiteKeyListItemView imageView) imageList.Add(imageView);
            }
            return imageList;
        }
    }
}
