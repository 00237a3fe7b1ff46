/*
 * Compiled XAML page whose controls bind to a new GuestVisitorSurveyViewModel created for each
 * page instance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenlaVik.ViewModels.WorkMatters.OfflineSurey;

namespace RenlaVik.Views.WorkMatters.OfflineSurey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuestVisitorSurveyPage : BaseContentPage
    {
        public GuestVisitorSurveyPage()
        {
            InitializeComponent();
            // Set after InitializeComponent, so the XAML-declared bindings already exist when this
            // context arrives.
            BindingContext = new GuestVisitorSurveyViewModel();
        }
    }
}
