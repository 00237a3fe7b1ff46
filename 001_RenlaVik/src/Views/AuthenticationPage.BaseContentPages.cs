/*
 * Shared base classes whose constructors call UtilityHelper.SetUserPrefferedAppLanguage, so
 * AuthenticationPage and other subclasses run it before their own constructor body.
 */
using Microsoft.Identity.Client;
using RenlaVik.Helpers;
using RenlaVik.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views
{
    public partial class AuthenticationPage : BaseContentPage
    {
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class BaseContentPage : ContentPage
    {
        public BaseContentPage()
        {
            UtilityHelper.SetUserPrefferedAppLanguage();
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class BaseContentView : ContentView
    {
        /// <summary>
        /// ContentView does not derive from ContentPage, so views need this separate base to get
        /// the same call.
        /// </summary>
        public BaseContentView()
        {
            UtilityHelper.SetUserPrefferedAppLanguage();
        }
    }
}
