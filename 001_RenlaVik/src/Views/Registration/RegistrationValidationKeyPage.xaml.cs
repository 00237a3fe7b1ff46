using Xamarin.Forms;

namespace RenlaVik.Views.Registration
{
    public partial class RegistrationValidationKeyPage : BaseContentPage
    {
    }
}
