using RenlaVik.Models;

namespace RenlaVik.ViewModels
{
    /// <summary>
    /// One site key image. Setting Item shows its image, ticked when the item is the chosen one.
    /// </summary>
    public class SiteKeyListItemViewModel : BaseViewModel
    {
        private TileItem _item;
        private string _itemImage;
        private bool _itemTickImage;

        public TileItem Item
        {
            get { return _item; }
            set
            {
                _item = value;
                ItemImage = _item.ImageName;
                ItemTickImage = _item.IsNotification;
                NotifyPropertyChanged("Item");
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
        /// Shows the tick over the image.
        /// </summary>
        public bool ItemTickImage
        {
            get { return _itemTickImage; }
            set
            {
                _itemTickImage = value;
                NotifyPropertyChanged("ItemTickImage");
            }
        }
    }
}
