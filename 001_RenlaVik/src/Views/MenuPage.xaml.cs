/*
 * Hosts the menu screen and drives a MenuViewModel that it creates as its binding context. Each
 * time the page appears, it applies the preferred language, resets the view model's tile
 * selection, rebuilds the menu items, shows the biometric and rate-review alerts and loads
 * maintenance details, with user data refreshed on every appearance except the first. Leaving the
 * page updates the menu notification icon. The back button needs two presses to exit.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using RenlaVik.Layout;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.ViewModels;
using Xamarin.Forms;

namespace RenlaVik.Views
{
    public partial class MenuPage : BaseContentPage
    {
        /// <summary>
        /// Set by the first back press and cleared on every appearance, so a press after returning
        /// to the page only shows the toast again.
        /// </summary>
        private bool _canGoBack;

        bool _isFirstTime = true;

        public MenuPage()
        {
            InitializeComponent();
            BindingContext = new MenuViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _canGoBack = false;
            UtilityHelper.SetUserPrefferedAppLanguage();

            // Only failures in the view model calls are reported to Crashes; the language setup
            // above runs outside the try.
            try
            {
                if (BindingContext is MenuViewModel viewModel)
                {
                    viewModel.IsViewAppeared = true; 
                    viewModel.SelectedTileIndex = -1;

                    viewModel.ExecuteSetMenuItems();
                    viewModel.BiometricInfoAlert();

                    viewModel.ShowAlertForRateReview(true);

                    // The first appearance only clears the flag, so the data fetch runs from the
                    // second appearance onward.
                    if (_isFirstTime)
                    {
                        _isFirstTime = false;
                    }
                    else
                    {
                        viewModel.UpdateFetchUserData();
                    }


                    viewModel.FetchMaintenanceDetails();
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (BindingContext is MenuViewModel viewModel)
            {
                viewModel.UpdateMenuNotificationIcon();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (!_canGoBack)
            {
                UtilityHelper.DisplayToast(AppResources.Press_again_to_exit);
                _canGoBack = true;
                return true;
            }

            _canGoBack = false;
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Returns the MenuTileView children of wrapLayout in layout order, skipping other child
        /// types; gives an empty list when there are none.
        /// </summary>
        public List<MenuTileView> DisplayedTileItesms()
        {
            var arrangedList = new List<MenuTileView>();

            if (wrapLayout.Children.Count > 0)
            {
                foreach (var item in wrapLayout.Children)
                {
                    if (item is MenuTileView viewItem)
                    {
                        arrangedList.Add(viewItem);
                    }
                }
            }

            return arrangedList;
        }
    }
}
