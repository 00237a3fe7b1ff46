/*
 * Moves medical history documents between the server and the device: deleting a record,
 * downloading a document's bytes, writing bytes to a file in the app cache, and opening or sharing
 * that file. The usual path is DownloadMedicalHistoryDocument, then SaveBytesToPath or
 * SaveTestResultBytesToPath, then ViewOrShareDocument with the returned path. Each server call
 * first checks server reachability and internet access. Failures caught here come back as false or
 * null after an alert, a console log or a crash report.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using RenlaVik.Models;
using RenlaVik.Models.MedicalHistory;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;

namespace RenlaVik.Helpers
{
    public class MedicalHistoryHelper
    {
        /// <summary>
        /// True only when the server reports success. Every other path returns false, after a
        /// no-connectivity alert when offline or a delete-failure alert otherwise.
        /// </summary>
        public async Task<bool> DeleteDocumentAsync(DeleteMedicalHistoryDetailParams deleteDocsParams)
        {
            bool fromScreen = true;
            try
            {
                var apiConnector = new APIConnector();
                var isServerReachable = await apiConnector.IsServerReachable();
                if (fromScreen && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    bool isSuccess = await apiConnector.DeleteMedicalHistoryDetailsAync(deleteDocsParams);
                    if (isSuccess)
                    {
                        return isSuccess;
                    }
                    else
                    {
                        if(deleteDocsParams != null)
                        {
                            // The alert wording depends on Type: the exact, case-sensitive enum
                            // name "document" gets the document message, and any other type gets
                            // the generic one.
                            if (deleteDocsParams.Type.Equals(MedicalHistoryType.document.ToString()))
                            {
                                AlertOnMainThread(AppResources.Error, AppResources.Fail_to_delete_document_Please_try_again);
                            }
                            else
                            {
                                AlertOnMainThread(AppResources.Error, AppResources.Unable_to_delete_the_item_Please_try_again);
                            }
                        }
                        else
                        {
                            AlertOnMainThread(AppResources.Error, AppResources.Unable_to_delete_the_item_Please_try_again);
                        }                       
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                }
                return false;
            }
            catch (Exception ex)
            {
                // The catch shows the same alerts as a refused delete, so the user sees one
                // message whether the server refused or the call threw.
                if(deleteDocsParams!=null)
                {
                    if(deleteDocsParams.Type.Equals(MedicalHistoryType.document.ToString()))
                    {
                        AlertOnMainThread(AppResources.Error, AppResources.Fail_to_delete_document_Please_try_again);
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Error, AppResources.Unable_to_delete_the_item_Please_try_again);
                    }
                }
                else
                {
                    AlertOnMainThread(AppResources.Error, AppResources.Unable_to_delete_the_item_Please_try_again);
                }
                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the bytes only when the download is non-empty. An empty array, no connectivity
        /// and an exception all give null, so callers cannot tell these cases apart.
        /// </summary>
        public async Task<byte[]> DownloadMedicalHistoryDocument(MHDocumentModel mHDocumentItem)
        {
            bool fromScreen = true;
            try
            {
                var apiConnector = new APIConnector();
                var isServerReachable = await apiConnector.IsServerReachable();
                if (fromScreen && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {

                    // The user id must be a number, because long.Parse throws otherwise and the
                    // catch below turns that into a null result.
                    DownloadMedicalHistoryDocumentParams downloadMedicalHistoryDocumentParams = new DownloadMedicalHistoryDocumentParams
                    {
                        FileName = mHDocumentItem.FileName,
                        FilePath = mHDocumentItem.FilePath,
                        FileType = mHDocumentItem.FileType,
                        UserId = long.Parse(Settings.AdminSettings.User.UserId),
                    };

                    byte[] documentBytes = await apiConnector.DownloadMedicalHistoryDocumentAsync(downloadMedicalHistoryDocumentParams);

                    if (documentBytes.Length != 0)
                    {
                        return documentBytes;
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("MedicalHistoryHelper - Download Fail : Error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Writes into the app cache under fileName, replacing any file of the same name, and
        /// returns the full path only if the file exists afterwards; a write error gives null.
        /// </summary>
        public static string SaveBytesToPath(byte[] fileBytes, string fileName)
        {
            try
            {
                // Save file in folder
                string path = Path.Combine(FileSystem.CacheDirectory, fileName);
                if (File.Exists(path))
                    File.Delete(path);
                File.WriteAllBytes(path, fileBytes);
                if (File.Exists(path))
                {
                    return path;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("MedicalHistoryHelper - Save file Fail : Error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Same steps as SaveBytesToPath, except that the target path is logged before writing.
        /// </summary>
        public static string SaveTestResultBytesToPath(byte[] fileBytes, string fileName)
        {
            try
            {
                // Save file in folder
                string path = Path.Combine(FileSystem.CacheDirectory, fileName);

                Console.WriteLine("MedicalHistoryHelper - SaveTestResultBytesToPath - FilePath: " + path);

                if (File.Exists(path))
                    File.Delete(path);
                File.WriteAllBytes(path, fileBytes);
                if (File.Exists(path))
                {
                    return path;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SaveTestResultBytesToPath - Save Pdf file Fail : Error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns false when no file exists at filePath or when opening fails; it returns true
        /// once the share or open request has completed.
        /// </summary>
        public async static Task<bool> ViewOrShareDocument(string filePath, string fileName)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    // For IOS we need to share a file not open!
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Share.RequestAsync(new ShareFileRequest { Title = fileName, File = new ShareFile(filePath) });
                    }
                    else
                    {
                        await Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(filePath) });
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("MedicalHistoryHelper - Open file Fail : Error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Instance method used by DeleteDocumentAsync. The alert is queued on the UI thread and
        /// not awaited, so the delete result is returned before the user dismisses the alert.
        /// </summary>
        void AlertOnMainThread(string title, string message)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(title, message, "OK");
            });
        }
    }
}
