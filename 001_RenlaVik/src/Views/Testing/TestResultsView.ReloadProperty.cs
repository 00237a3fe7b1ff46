/*
 * Declares a two-way bindable integer on the view where any change of value makes the view
 * invalidate its layout.
 */
using RenlaVik.Services;
using RenlaVik.ViewModels.WorkMatters;
using Xamarin.Forms;

namespace RenlaVik.Views.Testing
{
    public partial class TestResultsView : BaseContentView
    {
        /// <summary>
        /// The number only acts as a trigger, so bindings must set a different value each time,
        /// because Xamarin.Forms skips propertyChanged when the new value equals the old one.
        /// </summary>
        public static readonly BindableProperty ShouldReloadTestResultsProperty =
       BindableProperty.Create(
           propertyName: "ShouldReloadTestResults",
           returnType: typeof(int),
           declaringType: typeof(TestResultsView),
           defaultValue: 0,
           defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: (bindable, oldvalue, newvalue) =>
           {
               ((TestResultsView)bindable).InvalidateLayout();
           }
       );
    }
}
