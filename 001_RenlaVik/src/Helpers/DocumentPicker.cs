/*
 * Wraps the Xamarin.Essentials file and photo pickers so that callers get a FileResult or null
 * rather than an exception, with each failure reported to App Center Crashes. The three static
 * pick methods work independently of each other. IsValidMedicalHistoryFile checks a picked
 * result's content type against an allow-list, and the instance method copies a picked file into
 * the app cache directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Xamarin.Forms;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;

namespace RenlaVik.Helpers
{
    public class DocumentPicker
    {
        public static async Task<FileResult> PickDocument()
        {
            try
            {
                var result = await FilePicker.PickAsync();

                // Null means no file was chosen, and it is still passed back to the caller
                // unchanged.
                if (result != null)
                {
                    System.Console.WriteLine("PickDocument name - " + result.FileName + " - FileType :" + result.ContentType);
                }
                return result;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            // This line is reached only after an exception, so a failure and a cancelled pick both
            // return null.
            return null;
        }

        public static async Task<FileResult> PickGalleryImage()
        {
            try
            {
                return await MediaPicker.PickPhotoAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("PickPhoto error: " + ex.Message);
                Crashes.TrackError(ex);
            }
            return null;
        }

        public static async Task<FileResult> PickCameraImage()
        {
            try
            {
                return await MediaPicker.CapturePhotoAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("PickCameraImage error: " + ex.Message);
                Crashes.TrackError(ex);
            }
            return null;
        }

        private async Task<string> LoadPhotoToCacheAsync(FileResult photo)
        {
            if (photo == null)
                return null;

            using (var stream = await photo.OpenReadAsync())
            {
                // save the file into local storage
                var newFile = Path.Combine(FileSystem.CacheDirectory, photo.FileName);
                // File.Create overwrites any cached file with the same name, so two picks with the
                // same FileName end up at one path.
                using (var newStream = File.Create(newFile))
                    await stream.CopyToAsync(newStream);

                return newFile;
            }
        }

        public static bool IsValidMedicalHistoryFile(FileResult file)
        {
            List<string> validFormat = new List<string>()
            {
                "application/pdf",
                "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                "application/msword",
                "image/bmp", "image/jpeg", "image/png" };

            // The match is exact and case-sensitive on the MIME type, so a null file or an
            // unlisted type such as image/gif returns false.
            if (file != null && validFormat.Contains(file.ContentType))
                return true;
            return false;
        }
    }
}
