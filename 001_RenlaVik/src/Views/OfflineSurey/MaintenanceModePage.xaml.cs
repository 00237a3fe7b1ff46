/*
 * Shows a page whose XAML layout binds to a view model built from the given server-error flag and
 * maintenance details.
 */
using RenlaVik.ViewModels.OfflineSurey;
using Xamarin.Forms;
using RenlaVik.Models.Generic;

namespace RenlaVik.Views.OfflineSurey
{
    public partial class MaintenanceModePage : BaseContentPage
    {
        public MaintenanceModePage(bool IsServerError, MaintenanceDetailsModel maintenanceDetails)
        {
            InitializeComponent();
            // Set after InitializeComponent so the XAML-created bindings resolve against this view
            // model.
            BindingContext = new MaintenanceModeViewModel(IsServerError, maintenanceDetails);
        }
    }
}
