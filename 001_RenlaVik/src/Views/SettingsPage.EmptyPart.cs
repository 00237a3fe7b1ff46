using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenlaVik.Services;

namespace RenlaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BaseContentPage
    {
    }
}
