using RenlaVik.Models;
using RenlaVik.ViewModels;
using RenlaVik.Views;
using Xamarin.Forms;

namespace RenlaVik.Layout
{
    /// <summary>
    /// The registration's site key images: a WrapLayout of SiteKeyListItemViews.
    /// </summary>
    public class SiteKeyWrapLayout : WrapLayout
    {
        protected override View CreateItemView(TileItem item)
        {
            var itemView = new SiteKeyListItemView();
            ((SiteKeyListItemViewModel)itemView.BindingContext).Item = item;
            return itemView;
        }
    }
}
