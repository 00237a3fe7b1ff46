/*
 * Backs one menu tile: setting Item copies the tile's title, image and notification flag into
 * bindable properties and sets the "new" badge from the stored badge preference. The badge can be
 * shown only on tiles marked as notification tiles; on any other tile NewVisible stays false.
 */
using RenlaVik.Helpers;
using RenlaVik.Models;


namespace RenlaVik.ViewModels
{
    public class MenuTileViewModel : BaseViewModel
    {
        private TileItem _item;
        private string _itemTitle;
        private string _itemImage;
        private bool _newVisible;
        /// <summary>
        /// A public field, not a property, so changes to it raise no change notification;
        /// NewVisible reads it whenever that property is set.
        /// </summary>
        public bool IsNotification;

        /// <summary>
        /// The order inside the setter matters: IsNotification must be assigned before NewVisible,
        /// because the NewVisible setter reads it. Assigning null throws when the setter reads
        /// Title.
        /// </summary>
        public TileItem Item
        {
            get { return _item; }
            set
            {
                _item = value;
                ItemTitle = _item.Title;
                ItemImage = _item.ImageName;
                IsNotification = _item.IsNotification;
                NewVisible = PreferencesHelper.IsNotiBadgeVisible;
                NotifyPropertyChanged("Item");
            }
        }

        public string ItemTitle
        {
            get { return _itemTitle; }
            set
            {
                _itemTitle = value;
                NotifyPropertyChanged("ItemTitle");
            }
        }

        public string ItemImage
        {
            get { return _itemImage; }
            set
            {
                _itemImage = value;
                NotifyPropertyChanged("ItemImage");
            }
        }

        /// <summary>
        /// Any value is forced to false unless IsNotification is set, for example a true badge
        /// preference on a non-notification tile still gives false.
        /// </summary>
        public bool NewVisible
        {
            get { return _newVisible; }
            set
            {
                if (IsNotification)
                {
                    _newVisible = value;
                }
                else
                {
                    _newVisible = false;
                }
                
                NotifyPropertyChanged("NewVisible");
            }

        }
    }
}
