/*
 * Drives the registration step where the user picks one of sixteen images as a site key. The
 * constructor loads the tile list and wires the submit and cancel commands. The page binds to
 * SelectedSiteKeyImgIndex, whose setter marks the chosen tile once IsViewAppeared is true. Marking
 * reaches into the current RegistrationSiteKeyPage's item views, moves the IsNotification flag
 * from the last marked tile to the new one, and remembers that index. Submit writes the chosen
 * tile's asset path into the shared RegistrationDataModel and opens the password page with the
 * same model; cancel clears the saved user name and returns to login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.Resx;
using RenlaVik.Views.Registration;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.Registration
{
    /// <summary>
    /// Registration sitekey view model class
    /// </summary>
    public class RegistrationSiteKeyViewModel : BaseViewModel
    {

        private int _selectedSiteKeyImgIndex;
        private List<TileItem> _siteKeyImageItems;
        /// <summary>
        /// Index of the tile that was marked last, so the next selection can clear that tile's
        /// IsNotification flag.
        /// </summary>
        private int _preselectedIndex;
        /// <summary>
        /// Set from outside this class; until it is true, selections are stored but no tile is
        /// marked, since the page's item views may not exist yet.
        /// </summary>
        public bool IsViewAppeared;

        /// <summary>
        /// The selected site key image index
        /// </summary>
        public int SelectedSiteKeyImgIndex
        {
            get
            {
                return _selectedSiteKeyImgIndex;
            }

            set
            {
                _selectedSiteKeyImgIndex = value;
                // A negative index, a missing tile list or a view that has not appeared yet skips
                // marking, but the value is still stored and announced.
                if (value > -1 && SiteKeyImageItems != null && IsViewAppeared)
                {
                    SetSelectedItemMark(value);
                }

                NotifyPropertyChanged("SelectedSiteKeyImgIndex");
            }
        }

        /// <summary>
        /// The site key image items
        /// </summary>
        public List<TileItem> SiteKeyImageItems
        {
            get
            {
                return _siteKeyImageItems;
            }

            set
            {
                _siteKeyImageItems = value;
                NotifyPropertyChanged("SiteKeyImageItems");
            }
        }

        private RegistrationDataModel _registrationDataModel;

        /// <summary>
        /// The set sitekey submit command
        /// </summary>
        public ICommand SiteKeySubmitClicked { get; private set; }

        /// <summary>
        /// The set site key cancel command
        /// </summary>
        public ICommand SiteKeyCancelClicked { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationSiteKeyViewModel"/> class.
        /// </summary>
        /// <param name="registrationData">The registration data.</param>
        public RegistrationSiteKeyViewModel(RegistrationDataModel registrationData)
        {
            // Loading the tiles first is safe because it only sets SiteKeyImageItems and does not
            // read the registration data.
            LoadTileData();
            _registrationDataModel = registrationData;
            SiteKeySubmitClicked = new Xamarin.Forms.Command(ExecuteOnSiteKeySubmitClicked);

            SiteKeyCancelClicked = new Xamarin.Forms.Command(ExecuteOnSiteKeyCancelClicked);
        }
        private void LoadTileData()
        {
            // Each tile's Title holds the asset path that submit saves as the site key, and the
            // list position is the index the page binds to.
            List<TileItem> tileItems = new List<TileItem>()
            {
                new TileItem(){Title = "assets/images/sitekey/site-img01.jpg", ImageName = "siteimg01", IsNotification = false},
                new TileItem(){Title = "assets/images/sitekey/site-img02.jpg", ImageName = "siteimg02", IsNotification = false},
                new TileItem(){Title = "assets/images/sitekey/site-img03.jpg", ImageName = "siteimg03", IsNotification = false},

                new TileItem(){Title = "assets/images/sitekey/site-img04.jpg", ImageName = "siteimg04", IsNotification = false},
                new TileItem(){Title = "assets/images/sitekey/site-img05.jpg", ImageName = "siteimg05", IsNotification = false},
                new TileItem(){Title = "assets/images/sitekey/site-img06.jpg", ImageName = "siteimg06", IsNotification = false},

                new TileItem(){Title = "assets/images/sitekey/site-img07.jpg", ImageName = "siteimg07", IsNotification = false},
                new TileItem(){Title = "assets/images/sitekey/site-img08.jpg", ImageName = "siteimg08", IsNotification = false},
                new TileItem(){Title = "assets/images/sitekey/site-img09.jpg", ImageName = "siteimg09", IsNotification = false},

                new TileItem(){Title = "assets/images/sitekey/site-img10.jpg", ImageName = "siteimg10", IsNotification = false},
                new TileItem(){Title = "assets/images/sitekey/site-img11.jpg", ImageName = "siteimg11", IsNotification = false},
                new TileItem(){Title = "assets/images/sitekey/site-img12.jpg", ImageName = "siteimg12", IsNotification = false},

                new TileItem(){Title = "assets/images/sitekey/site-img13.jpg", ImageName = "siteimg13", IsNotification = false},
                new TileItem(){Title = "assets/images/sitekey/site-img14.jpg", ImageName = "siteimg14", IsNotification = false},
                new TileItem(){Title = "assets/images/sitekey/site-img15.jpg", ImageName = "siteimg15", IsNotification = false},

                new TileItem(){Title = "assets/images/sitekey/site-img16.jpg", ImageName = "siteimg16", IsNotification = false}
            };
            
            SiteKeyImageItems = tileItems;
        }
        private void ExecuteOnSiteKeyCancelClicked(object obj)
        {
            // Clearing the saved user name before showing the login page keeps the abandoned
            // registration's user from being reused there.
            PreferencesHelper.UserNameSaved = null;
            Application.Current.MainPage = new RenlaVik.Views.LoginPage();
        }
        private async void ExecuteOnSiteKeySubmitClicked(object obj)
        {
            // Any index above -1 counts as a choice; only a negative index shows the "site image
            // required" alert.
            if (SelectedSiteKeyImgIndex > -1)
            {
                // When RegisterUser is null, the tap does nothing: no alert is shown and the page
                // stays.
                if (_registrationDataModel.RegisterUser != null) 
                {
                    // For example, index 4 stores "assets/images/sitekey/site-img05.jpg", because
                    // the list is zero-based.
                    _registrationDataModel.RegisterUser.SiteKey = SiteKeyImageItems.ElementAt(SelectedSiteKeyImgIndex).Title;
                    Application.Current.MainPage = new RegistrationPasswordPage(_registrationDataModel);
                }
                
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.SiteImageisRequired, "OK");
            }
        }
        private void SetSelectedItemMark(int value)
        {
            RegistrationSiteKeyPage regPage = Application.Current.MainPage as RegistrationSiteKeyPage;
            if (regPage != null)
            {
                List<Views.SiteKeyListItemView> siteKeyImageItems = regPage.DisplayedSiteKeyImageItems();
                // With one item or none, no tile is marked, but _preselectedIndex is still updated
                // below.
                if (siteKeyImageItems.Count > 1)
                {
                    SiteKeyListItemViewModel itemView = siteKeyImageItems[value].BindingContext as SiteKeyListItemViewModel;

                    if (itemView != null)
                    {
                        // For example, moving from tile 3 to tile 7 sets tile 3's IsNotification
                        // to false and tile 7's to true; choosing 7 again skips the clearing step.
                        if (value != _preselectedIndex)
                        {
                            SiteKeyImageItems.ElementAt(_preselectedIndex).IsNotification = false;
                        }
                        SiteKeyImageItems.ElementAt(value).IsNotification = true;
                        itemView.ItemTickImage = true;
                    }
                }
            }
            // This runs even when the main page is not a RegistrationSiteKeyPage, so the
            // remembered index follows the latest selection whether or not a tile was marked.
            _preselectedIndex = value;
        }
    }
}
