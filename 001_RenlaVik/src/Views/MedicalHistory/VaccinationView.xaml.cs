/*
 * Hosts a vaccination list with its own view model, which the constructor creates and binds to the
 * inner content. The view's own BindingContext is left for a parent medical-history model. Each
 * layout invalidation copies that model's view-only flag into edit/delete visibility, then reloads
 * the vaccination data. Rows reach back to the list and this view through the row template.
 */
using System;
using RenlaVik.Services;
using RenlaVik.ViewModels;
using RenlaVik.ViewModels.MedicalHistory;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.MedicalHistory
{
    public partial class VaccinationView : BaseContentView
    {
        VaccinationViewModel _vaccinationViewModel;
        ListView vaccinationList;
        ContentView activityContent;
        StackLayout activityStack;
        ActivityIndicator actIndicator;

        public int ShouldReloadVaccinationResults
        {
            get { return (int)GetValue(ShouldReloadVaccinationResultsProperty); }
            set { SetValue(ShouldReloadVaccinationResultsProperty, value); }
        }

        public VaccinationView()
        {
            InitializeComponent();
            // The row template (VaccinationRowTemplate) finds the list by this name.
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("vaccinationList", vaccinationList);
            _vaccinationViewModel = new VaccinationViewModel();

            // Binding Content rather than the view keeps the view's own BindingContext free for
            // the parent model that InvalidateLayout checks.
            Content.BindingContext = _vaccinationViewModel;
        }

        protected override void InvalidateLayout()
        {
            base.InvalidateLayout();
            if (BindingContext is MedicalHistoryViewModel medicalViewModel)
            {
                System.Console.WriteLine(" ",$" {medicalViewModel.IsVaccinationViewOnly.ToString()}");
                // Edit and delete are shown only when the parent says the section is not
                // view-only.
                _vaccinationViewModel.IsEditDeleteVisble = !medicalViewModel.IsVaccinationViewOnly;                
            }
            // Reloads on every layout invalidation, not just once.
            if (_vaccinationViewModel != null)
            {
                _vaccinationViewModel.ReloadVaccinationData();
            }

        }

        /// <summary>
        /// One row of vaccinationList, built by VaccinationRowTemplate.
        /// </summary>
        object LoadVaccinationItemTemplate()
        {
            // Each row gets the list first, then this view, in that order.
            return new VaccinationRowTemplate { parentValues = new object[] { vaccinationList, this } }.LoadDataTemplate();
        }

        private sealed partial class VaccinationRowTemplate
        {
            internal object[] parentValues;
        }
    }
}
