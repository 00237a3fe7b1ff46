/*
 * Page for one image, whose XAML bindings resolve against a view model built from the given path.
 */
using RenlaVik.ViewModels;
using Xamarin.Forms;

namespace RenlaVik.Views
{
    public partial class ImageViewPage : BaseContentPage
    {
        public ImageViewPage(string imagePath)
        {
            InitializeComponent();
            // Set after InitializeComponent so the XAML-created elements exist when bindings
            // attach.
            BindingContext = new ImageViewModel(imagePath);
        }
    }
}
