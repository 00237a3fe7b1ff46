/*
 * Shows a XAML-defined page whose bindings read from a view model built around the registration
 * data handed to the constructor.
 */
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.ViewModels.WorkMatters.ConsentsV2;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.WorkMatters.ConsentsV2
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegistrationV2ValidationKeyPage : BaseContentPage
	{
		public RegistrationV2ValidationKeyPage (RegistrationDataModel registrationData)
		{
			InitializeComponent ();
            // Set after InitializeComponent, so the XAML's bindings resolve against this view
            // model.
            this.BindingContext = new RegistrationV2ValidationKeyViewModel(registrationData);
		}
    }
}
