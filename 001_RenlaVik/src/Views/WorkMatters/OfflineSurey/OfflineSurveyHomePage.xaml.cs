/*
 * Builds the offline survey home page from its compiled XAML and binds it to a new view model made
 * from the server-error flag and maintenance details.
 */
using RenlaVik.Helpers;
using RenlaVik.Models.Generic;
using RenlaVik.Resx;
using RenlaVik.ViewModels.WorkMatters.OfflineSurey;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.WorkMatters.OfflineSurey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineSurveyHomePage : BaseContentPage
    {
        public OfflineSurveyHomePage(bool IsServerError, MaintenanceDetailsModel maintenanceDetails)
        {
            InitializeComponent();
            // Each page instance gets its own view model, and both constructor arguments are
            // passed straight through to it.
            BindingContext = new OfflineSurveyHomeViewModel(IsServerError, maintenanceDetails);
        }
    }
}
