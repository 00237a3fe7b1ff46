/*
 * Builds the offline survey page from its compiled XAML and binds it to a fresh view model.
 */
using RenlaVik.ViewModels.OfflineSurey;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.OfflineSurey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineSurveyPage : BaseContentPage
    {
        public OfflineSurveyPage()
        {
            InitializeComponent();
            // Each page instance gets its own view model, so state isn't shared between pages.
            BindingContext = new OfflineSurveyViewModel();
        }
    }
}
