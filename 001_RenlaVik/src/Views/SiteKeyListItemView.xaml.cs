/*
 * Builds a list-item view from its XAML and binds it to a new view model of its own.
 */
using Xamarin.Forms;
using RenlaVik.Services;
using RenlaVik.ViewModels;

namespace RenlaVik.Views
{
    public partial class SiteKeyListItemView : BaseContentView
    {
        public SiteKeyListItemView()
        {
            InitializeComponent();
            // Setting BindingContext here overrides any context the view would otherwise inherit
            // from its parent.
            BindingContext = new SiteKeyListItemViewModel();
        }

    }
}
