/*
 * Declares the named elements of the AntibodyTiterView layout as private fields, along with a
 * bindable integer property that makes the view recompute its layout whenever the property
 * changes. The fields refer to a list, an activity container, a stack and a spinner that are
 * described in the XAML file named above the class.
 */
#pragma warning disable
using global::System;
using global::System.Collections.Generic;
using global::System.ComponentModel;
using global::System.Linq;
using global::System.Threading.Tasks;

using global::Xamarin.Forms;
using global::Xamarin.Forms.Xaml;
using global::Xamarin.Forms.Internals;

using global::RenlaVik.Models;
namespace RenlaVik.Views.MedicalHistory
{
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views/WorkMatters/MedicalHistory/AntibodyTiterView.xaml")]
    public partial class AntibodyTiterView : BaseContentView
    {
        [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private ListView antibodyTiterList;

        [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private ContentView activityContent;

        [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private StackLayout activityStack;

        [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private ActivityIndicator actIndicator;

        /// <summary>
        /// When the bound integer changes (for example from 0 to 1), the handler calls
        /// InvalidateLayout on that view without reading the new value, so an increasing counter
        /// works as a reload signal; assigning the same number again does not run the handler.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty ShouldReloadAntibodyTiterResultsProperty =
        Xamarin.Forms.BindableProperty.Create("ShouldReloadAntibodyTiterResults", typeof(int), typeof(AntibodyTiterView), 0, Xamarin.Forms.BindingMode.OneWay, null, (bindable, oldvalue, newvalue) => ((AntibodyTiterView)bindable).InvalidateLayout());
    }
}
