/*
 * Declares a single parameterless call for opening the app's settings.
 */
namespace RenlaVik.Helpers
{
    public interface IAppSettingsHelper
    {
        void OpenAppSettings();
    }
}
