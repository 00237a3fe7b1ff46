/*
 * Loads the view's XAML at runtime, fills the named control fields, and registers an integer
 * bindable property whose changes force a new layout pass. The property's change callback ignores
 * the old and new values, so it works as a trigger rather than as data.
 */
using RenlaVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#pragma warning disable CS0108 // Member hides inherited member; missing new keyword

namespace RenlaVik.Views.Testing
{
    [XamlFilePath("Views/WorkMatters/Testing/TakeNewTestView.xaml")]
    public partial class TakeNewTestView : BaseContentView
    {
        private void __InitComponentRuntime()
        {
            // The XAML must be parsed first, because the FindByName lookups below only find names
            // after this call has built the namescope.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml<TakeNewTestView>(this, typeof(TakeNewTestView));
            takeNewTestList = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ListView>(this, "takeNewTestList");
            activityContent = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ContentView>(this, "activityContent");
            activityStack = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "activityStack");
            actIndicator = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ActivityIndicator>(this, "actIndicator");
        }
        static TakeNewTestView()
        {
            // The default is 0. Changing it, say from 0 to 1, casts the owner and calls
            // InvalidateLayout, while setting the same value again leaves the callback silent.
            ShouldReloadTakeNewTestProperty = BindableProperty.Create(
                "ShouldReloadTakeNewTest", 
                typeof(int), 
                typeof(TakeNewTestView), default(int), 
                propertyChanged: (bindable, oldvalue, newvalue) => (((TakeNewTestView)bindable)).InvalidateLayout());
        }

        public static readonly BindableProperty ShouldReloadTakeNewTestProperty;
    }
}
