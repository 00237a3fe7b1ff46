/*
 * Defines a two-way integer bindable property on the vaccination view, and any change to its value
 * makes the view recompute its layout.
 */
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.ViewModels;
using RenlaVik.ViewModels.MedicalHistory;
using RenlaVik.Views.MedicalHistory;
using Xamarin.Forms;

namespace RenlaVik.Views.MedicalHistory
{
    public partial class VaccinationView : BaseContentView
    {
        public static readonly BindableProperty ShouldReloadVaccinationResultsProperty =
            BindableProperty.Create(nameof(ShouldReloadVaccinationResults), typeof(int), typeof(VaccinationView), default(int), BindingMode.TwoWay, propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                // The static callback receives its owner only as a BindableObject, so this cast
                // recovers the view instance.
                var ctrl = (VaccinationView)bindable;
                ctrl.InvalidateLayout();
            });
    }
}
