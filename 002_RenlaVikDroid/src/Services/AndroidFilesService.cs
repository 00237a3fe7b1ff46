/*
 * Downloads a file into a folder under the app's external files directory and opens certain
 * downloaded PDFs through a FileProvider content URI. DownloadFile records the URL in a field and
 * starts an asynchronous WebClient download. DownloadCompleted later raises OnFileDownloaded. When
 * the recorded URL matches one of the two policy URLs in AdminSettings, it also opens the file
 * from the PdfFiles folder. The completion handler uses whatever URL the latest DownloadFile call
 * stored.
 */
using System.ComponentModel;
using System.IO;
using System.Net;
using RenlaVik.Droid.Services;
using RenlaVik.Helpers;
using RenlaVik.Services;
using RenlaVik.Settings;
using Android.Content;
using Android.Net;
using Android.Widget;
using Java.IO;
using static Android.Provider.MediaStore;
using Android.Webkit;
using File = System.IO.File;
using FileProvider = AndroidX.Core.Content.FileProvider;

[assembly: Xamarin.Forms.Dependency(typeof(AndroidFilesService))]
namespace RenlaVik.Droid.Services
{
    public class AndroidFilesService : IFilesService
    {
    
        public string StorageDirectory
        {
            get { return global::Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath; }
        }

        public event System.EventHandler<DownloadEventArgs> OnFileDownloaded;
        /// <summary>
        /// Last URL passed to DownloadFile. DownloadCompleted compares it with the policy URLs to
        /// decide which file to open.
        /// </summary>
        string FileDownloadUrl = "";

        /// <summary>
        /// Downloads file to Storage Path
        /// </summary>
        /// <param name="url"></param>
        /// <param name="folder"></param>
        public void DownloadFile(string url, string folder)
        {
            FileDownloadUrl = url;
            // CreateDirectory does nothing if the folder already exists, so repeated downloads
            // into the same folder need no check.
            var folderPath = Path.Combine(StorageDirectory, folder);            
            Directory.CreateDirectory(folderPath);
            try
            {               
                WebClient webClient = new WebClient();
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadCompleted);

                // file path is set b/w external storage and filename for Mobile PDF
                var path = Path.Combine(folderPath, Path.GetFileName(url));
                // The saved file takes the URL's last path segment as its name; for example, a URL
                // ending in /docs/policy.pdf is saved as policy.pdf inside folderPath.
                webClient.DownloadFileAsync(new System.Uri(url), path);
            }
            catch (System.Exception ex)
            {               
                // Only errors thrown while starting the download arrive here; failures during the
                // transfer are reported by DownloadCompleted.
                OnFileDownloaded?.Invoke(this, new DownloadEventArgs(isSuccessful: false));
            }
        }

        /// <summary>
        /// Opens the Download File to view
        /// </summary>
        /// <param name="path"></param>
        public void OpenFile(string path)
        {
            Context context = global::Android.App.Application.Context;

            // The extension is taken from the file URI text, so a path ending in policy.pdf gives
            // pdf, which is then mapped to a MIME type.
            var extension = MimeTypeMap.GetFileExtensionFromUrl(global::Android.Net.Uri.FromFile(new Java.IO.File(path)).ToString());
            string mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
            // The authority must match the FileProvider declared for this package with the
            // .fileprovider suffix. The content URI lets another app read a file private to this
            // one.
            Uri fileurl = FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", new Java.IO.File(path));
            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(fileurl, mimeType);
            intent.AddFlags(ActivityFlags.NewTask);
            // Without this flag the receiving app could not read the content URI.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            Intent intentPDF = Intent.CreateChooser(intent, "Open with:");
            intentPDF.AddFlags(ActivityFlags.NewTask);
            try
            {
                context.StartActivity(intent);
            }
            catch (System.Exception ex)
            {
                // Reached when no installed app can handle the view intent; a short toast replaces
                // the viewer.
                Toast.MakeText(context, "No application available to View PDF", ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Completion Handler for Downloading File in Mobile
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A failed transfer only raises the event with isSuccessful false; nothing is opened.
            if (e.Error != null)
            {
                OnFileDownloaded?.Invoke(this, new DownloadEventArgs(isSuccessful: false));
            }
            else if (OnFileDownloaded != null)
            {
                // This branch runs only when something is subscribed to OnFileDownloaded, so
                // without listeners a successful download is never opened.
                Context context = global::Android.App.Application.Context;
                OnFileDownloaded?.Invoke(this, new DownloadEventArgs(isSuccessful: true));
                // The folder name is fixed here, so this handler only opens downloads that were
                // made into PdfFiles.
                string folderPath = Path.Combine(StorageDirectory, "PdfFiles");
                string filePath = "";
                if (FileDownloadUrl == AdminSettings.DataPrivacyPolicyUrl)
                {
                    filePath = Path.Combine(folderPath, Path.GetFileName(FileDownloadUrl));
                }
                else if (FileDownloadUrl == AdminSettings.CCPAAddendumUrl)
                {
                    filePath = Path.Combine(folderPath, Path.GetFileName(FileDownloadUrl));
                }
                else
                {
                    // Any other URL is reported as not openable, even though the download itself
                    // succeeded.
                    Toast.MakeText(context, "Unable to open the file", ToastLength.Short)
                        .Show();
                }
                // Runs only when one of the policy URLs set filePath.
                if (!string.IsNullOrEmpty(filePath))
                {
                    OpenFile(filePath);
                }
            }

        }
    }
}
