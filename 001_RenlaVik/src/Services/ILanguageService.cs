/*
 * Declares a single call that returns the device language as a string.
 */
namespace RenlaVik.Services
{
    public interface ILanguageService
    {
        string GetDeviceLanguage();
    }
}
