// Stand-in for Xamarin.Essentials Browser, Launcher and Share: the request goes to the host
// (StandInHost.OpenRequest) as one line, since the apps that would open it are on the phone.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External,
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => StandInHost.HandOpenRequest("Browser: " + uri);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(uri);
    }

    /// <summary>
    /// Every link can be opened: the host takes it.
    /// </summary>
    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(true);

        public static Task OpenAsync(string uri) => StandInHost.HandOpenRequest("Launcher: " + uri);

        public static Task OpenAsync(OpenFileRequest request)
        {
            return StandInHost.HandOpenRequest("Launcher: file " + request.File.FullPath + " (" + request.File.ContentType + ")");
        }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            return StandInHost.HandOpenRequest("Share: " + request.Title + " " + request.File.FullPath);
        }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }
}
