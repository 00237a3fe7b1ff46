// Stand-in for Xamarin.Essentials FilePicker and MediaPicker: the user names a file on the host's
// screen (StandInHost.AskForFile); the camera is a device, so a photo taken is a blank image.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        public static Task<FileResult> PickAsync() => StandInHost.PickFileAsync("Pick a file");
    }

    public static class MediaPicker
    {
        // A 1x1 white PNG.
        private const string BlankImage = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC";

        public static Task<FileResult> PickPhotoAsync() => StandInHost.PickFileAsync("Pick a photo");

        /// <summary>
        /// Writes a blank image into a new folder under the cache folder, under a new name, and
        /// returns it; the app's own copies into the cache folder are then separate files.
        /// </summary>
        public static Task<FileResult> CapturePhotoAsync()
        {
            var folder = Directory.CreateDirectory(Path.Combine(FileSystem.CacheDirectory, Guid.NewGuid().ToString("N"))).FullName;
            var path = Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".png");
            File.WriteAllBytes(path, Convert.FromBase64String(BlankImage));
            return Task.FromResult(new FileResult(path));
        }
    }
}
