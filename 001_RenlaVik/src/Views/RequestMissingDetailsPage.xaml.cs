using RenlaVik.ViewModels;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views
{
    /// <summary>
    /// Asks for the contact details, time zone and date of birth the account lacks, before the
    /// menu.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestMissingDetailsPage : BaseContentPage
    {
        public RequestMissingDetailsPage()
        {
            InitializeComponent();
            BindingContext = new RequestMissingDetailsViewModel();
        }
    }
}
