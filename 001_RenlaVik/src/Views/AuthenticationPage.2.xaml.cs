using Microsoft.Identity.Client;
using RenlaVik.APIClasses;
using RenlaVik.APIInterfaces;
using RenlaVik.DataAccess;
using RenlaVik.DbInterfaces;
using RenlaVik.Dependencies;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Properties;
using RenlaVik.ViewClasses;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views
{
    [XamlFilePath("Views/WorkMatters/AuthenticationPage.xaml")]
    public partial class AuthenticationPage : BaseContentPage
    {
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class BaseContentPage : ContentPage
    {
        /// <summary>
        /// Derived pages get the preferred app language applied here, before their own constructor
        /// body runs, so text they load while initialising can pick up that language.
        /// </summary>
        public BaseContentPage()
        {
            UtilityHelper.SetUserPrefferedAppLanguage();
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class BaseContentView : ContentView
    {
        /// <summary>
        /// Views follow the same rule as pages.
        /// </summary>
        public BaseContentView()
        {
            UtilityHelper.SetUserPrefferedAppLanguage();
        }
    }
}
