/*
 * Gets Apple Wallet pass files from the server through APIConnector and hands them to the platform
 * IWalletPassHandler, which is used only on iOS when the pass library is available. The download
 * methods fetch the pass bytes for a survey, a test result or an attestation.
 * SaveAndAddPassFileAsync writes the bytes to one fixed file in local application data, and
 * AddPassByUrlAsync adds that file to the wallet. The outcome is reported to the user on the main
 * thread. The matching "exists" methods download the same bytes and only report whether any came
 * back. DownloadPkPassFile separately streams any URL into the cache directory with cancellation
 * support.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Settings;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using RenlaVik.Models;

namespace RenlaVik.Helpers
{
    public class WalletPassHelper
    {
        HttpClient _client;
        /// <summary>
        /// Used both as the read buffer length in DownloadPkPassFile and as the FileStream buffer
        /// size in OpenStream.
        /// </summary>
        int bufferSize = 4095;

        public WalletPassHelper()
        {
            // One HttpClient per helper instance; only DownloadPkPassFile uses it, and the server
            // calls go through new APIConnector instances.
            _client = new HttpClient();
        }

        /// <summary>
        /// Resolves passName against the local application data folder. On any platform other than
        /// iOS, or without the pass library, it returns added without touching the wallet.
        /// </summary>
        public async Task<WalletStatus> AddPassByNameAsync(string passName) 
        {
            // Add Pass to wallet.
            if (Device.RuntimePlatform == Device.iOS && DependencyService.Get<IWalletPassHandler>().IsPassLibraryAvailable()) 
            {
                string passFileUrl = Path.Combine((Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)), passName);

                return await AddPassByUrlAsync(passFileUrl);
            }
            return WalletStatus.added;
        }

        /// <summary>
        /// Returns failed when the file is missing, the platform is not iOS or the pass library is
        /// unavailable; otherwise it returns whatever status the platform handler reports.
        /// </summary>
        public async Task<WalletStatus> AddPassByUrlAsync(string passFileUrl) 
        {
            // Add Pass to wallet.
            if(File.Exists(passFileUrl) && Device.RuntimePlatform == Device.iOS && DependencyService.Get<IWalletPassHandler>().IsPassLibraryAvailable()) 
            {
                return await DependencyService.Get<IWalletPassHandler>().AddPassAsync(passFileUrl);
               
            }
            return WalletStatus.failed;
        }

        /// <summary>
        /// Streams the response body to a file in the cache directory and returns that file's path.
        /// Any failure returns null, including a non-success status, an I/O error or cancellation
        /// through the token.
        /// </summary>
        public async Task<string> DownloadPkPassFile(string url, CancellationToken token)
        {
            try
            {
                // ResponseHeadersRead returns once headers arrive, so the body is streamed in
                // chunks rather than buffered whole in memory.
                var response = await _client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"The request returned with HTTP status code {response.StatusCode}");
                }

                // Path.GetFileName strips any directory part from the Content-Disposition name. A
                // missing name, "." or ".." falls back to a fixed name, so the file always lands
                // directly in the cache directory.
                var fileName = Path.GetFileName(response.Content.Headers?.ContentDisposition?.FileName ?? string.Empty);
                if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                {
                    fileName = "FileFolderPath";
                }

                // Without a Content-Length header the total is -1 and progress is not computed.
                long totalData = response.Content.Headers.ContentLength ?? -1L;
                var canSendProgress = !(totalData == -1);

                string filePath = Path.Combine(FileSystem.CacheDirectory, fileName);

                // OpenStream uses FileMode.Create, so an existing file with the same name is
                // truncated and overwritten.
                using (var fileStream = OpenStream(filePath))
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    var totalRead = 0L;

                    byte[] buffer = new byte[bufferSize];

                    var isMoreDataToRead = true;

                    do
                    {
                        // If the user has clicked on the Cancel button. We stop the download process.
                        token.ThrowIfCancellationRequested();
                        var read = await stream.ReadAsync(buffer, 0, buffer.Length, token);

                        // A read of 0 bytes marks the end of the stream and ends the loop.
                        if (read == 0)
                        {
                            isMoreDataToRead = false;
                        }
                        else
                        {
                            await fileStream.WriteAsync(buffer, 0, read);
                            totalRead += read;

                            if (canSendProgress)
                            {
                                // Percentage of the declared length, e.g. 4095 bytes read of 10000
                                // gives 40.95.
                                var progressStatus = ((totalRead * 1d) / (totalData * 1d) * 100);
                                Console.WriteLine("WalletPassHelper -- DownloadPkPassFile - Download Progress value " + progressStatus.ToString());
                            }
                        }
                    } while (isMoreDataToRead);

                    return filePath;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("WalletPassHelper - DownloadPkPassFile : Error - " + ex.ToString());
                Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Reports whether the server has a pass for this survey type by downloading it and
        /// checking for non-empty bytes. An unreachable server, a missing user or any exception
        /// gives false.
        /// </summary>
        public async Task<bool> SurveyPassExistInServerAsync(SurveyType surveyType)
        {
            var methodPass = true;
            try
            {
                var isReachable = await new APIConnector().IsServerReachable();
                if (methodPass && isReachable)
                {
                    if (AdminSettings.User != null && 
                        !(string.IsNullOrEmpty(AdminSettings.User.UserId)))
                    {
                        // The survey date is the current time in UTC, formatted with
                        // AdminSettings.WalletDateFormat. The download methods build the same
                        // request this way, so both target the same pass.
                        string survey_date = DateTime.Now.ToUniversalTime().ToString(AdminSettings.WalletDateFormat);

                        PassBookRequest passBookRequest = new PassBookRequest()
                        {
                            UserId = AdminSettings.User.UserId,
                            SurveyType = surveyType.GetDescription(),
                            SurveyDate = survey_date,
                            LangKey = AdminSettings.User.PreferedLanguage
                        };

                        var downloadedData = await (new APIConnector().DownloadSurveyPassFileAsync(passBookRequest));

                        // A null result throws inside the try and ends as false through the catch.
                        if (downloadedData.Length > 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("WalletPassHelper - SurveyPassExistInServerAsync : Error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Same existence check as for surveys, but for the attestation pass, which needs no
        /// request parameters.
        /// </summary>
        public async Task<bool> AttestationPassExistInServerAsync()
        {
            var methodPass = true;
            try
            {
                var isReachable = await new APIConnector().IsServerReachable();
                if (methodPass && isReachable)
                {
                    if (AdminSettings.User != null &&
                        !(string.IsNullOrEmpty(AdminSettings.User.UserId)))
                    {
                        
                        var downloadedData = await (new APIConnector().DownloadAttestationPassFileAsync());

                        if (downloadedData.Length > 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("WalletPassHelper - AttestationPassExistInServerAsync : Error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Downloads the survey pass and tries to add it to the wallet. It returns true once
        /// non-empty bytes were saved, whatever the wallet status turns out to be.
        /// </summary>
        public async Task<bool> DownloadAndAddPassToWalletAsync(SurveyType surveyType)
        {
            var methodPass = true;
            try
            {
                var isReachable = await new APIConnector().IsServerReachable();
                if (methodPass && isReachable)
                {
                    if (AdminSettings.User != null &&
                        !(string.IsNullOrEmpty(AdminSettings.User.UserId)))
                    {
                        string survey_date = DateTime.Now.ToUniversalTime().ToString(AdminSettings.WalletDateFormat);

                        PassBookRequest passBookRequest = new PassBookRequest()
                        {
                            UserId = AdminSettings.User.UserId,
                            SurveyType = surveyType.GetDescription(),
                            SurveyDate = survey_date,
                            LangKey = AdminSettings.User.PreferedLanguage
                        };

                        var downloadedData = await (new APIConnector().DownloadSurveyPassFileAsync(passBookRequest));

                        if (downloadedData.Length > 0)
                        {
                            var walletStatus = await SaveAndAddPassFileAsync(downloadedData);

                            // Handle wallet status on main thread.  
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                switch (walletStatus)
                                {
                                    // added and notSupported are only logged; replaced and failed
                                    // also show an alert.
                                    case WalletStatus.added:
                                        Console.WriteLine("Wallet pass added successfully.");
                                        break;
                                    case WalletStatus.replaced:
                                        Console.WriteLine("Wallet pass replaced successfully.");
                                        await App.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.Pass_updated_successfully_in_wallet, "OK");
                                        break;
                                    case WalletStatus.failed:
                                        Console.WriteLine("Wallet pass failed to add.");
                                        await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_adding_pass_to_Wallet_App, "OK");
                                        break;
                                    case WalletStatus.notSupported:
                                        Console.WriteLine("Wallet pass not supported device.");
                                        break;
                                }
                            });

                            return true;
                        }
                    }

                    // Reached when the server is reachable but there is no user ID or the download
                    // was empty. An unreachable server returns false without any alert.
                    await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_adding_pass_to_Wallet_App, "OK");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("WalletPassHelper - DownloadAndAddPassToWalletAsync : Error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Uses AdminSettings.UserId for the request but reads PreferedLanguage through
        /// AdminSettings.User. A null user therefore throws and ends as false.
        /// </summary>
        public async Task<bool> TestResultPassExistInServerAsync(string testingId)
        {
            var methodPass = true;
            try
            {
                var isReachable = await new APIConnector().IsServerReachable();
                if (methodPass && isReachable)
                {
                    // An empty test result ID skips the download and gives false.
                    if (!string.IsNullOrEmpty(testingId))
                    {
                        TestingPassRequestParams testingPassRequestParams = new TestingPassRequestParams()
                        {
                            TestResultID = testingId,
                            UserId = AdminSettings.UserId,
                            LangKey = AdminSettings.User.PreferedLanguage
                        };

                        var downloadedData = await new APIConnector().DownloadTestResultPassFileAsync(testingPassRequestParams);

                        if (downloadedData.Length > 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("WalletPassHelper - TestResultPassExistInServerAsync : Error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// The test-result counterpart of DownloadAndAddPassToWalletAsync: same save, wallet and
        /// alert handling, keyed by testingResultId.
        /// </summary>
        public async Task<bool> DownloadAndAddPassToWalletForTestingAsync(string testingResultId)
        {
            var methodPass = true;
            try
            {
                var isReachable = await new APIConnector().IsServerReachable();
                if (methodPass && isReachable)
                {
                    if (!string.IsNullOrEmpty(testingResultId))
                    {
                        TestingPassRequestParams testingPassRequestParams = new TestingPassRequestParams()
                        {
                            TestResultID = testingResultId,
                            UserId = AdminSettings.UserId,
                            LangKey = AdminSettings.User.PreferedLanguage
                        };

                        var downloadedData = await new APIConnector().DownloadTestResultPassFileAsync(testingPassRequestParams);

                        if (downloadedData.Length > 0)
                        {
                            var walletStatus = await SaveAndAddPassFileAsync(downloadedData);

                            // Handle wallet status on main thread.  
                            MainThread.BeginInvokeOnMainThread( async () =>
                            {
                                switch (walletStatus)
                                {
                                    case WalletStatus.added:
                                        Console.WriteLine("Testing Wallet pass added successfully.");
                                        break;
                                    case WalletStatus.replaced:
                                        Console.WriteLine("Testing Wallet pass replaced successfully.");
                                        await App.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.Pass_updated_successfully_in_wallet, "OK");
                                        break;
                                    case WalletStatus.failed:
                                        Console.WriteLine("Testing Wallet pass failed to add.");
                                        await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_adding_pass_to_Wallet_App, "OK");
                                        break;
                                    case WalletStatus.notSupported:
                                        Console.WriteLine("Testing Wallet pass not supported device.");
                                        break;
                                }
                            });

                            return true;
                        }
                    }

                    // The error alert is shown for an empty ID or an empty download, but not when
                    // the server is unreachable.
                    await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_adding_pass_to_Wallet_App, "OK");
                    
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("WalletPassHelper - DownloadAndAddPassToWalletTestingAsync : Error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return false;

        }

        /// <summary>
        /// Has no user check and shows no alert for an empty download; only wallet-status outcomes
        /// are reported to the user.
        /// </summary>
        public async Task<bool> DownloadAndAddPassToWalletForAttestationAsync()
        {
            var methodPass = true;
            try
            {
                var isReachable = await new APIConnector().IsServerReachable();
                if (methodPass && isReachable)
                {
                    var downloadedData = await new APIConnector().DownloadAttestationPassFileAsync();

                    if (downloadedData.Length > 0)
                    {
                        var walletStatus = await SaveAndAddPassFileAsync(downloadedData);

                        // Handle wallet status on main thread.  
                        MainThread.BeginInvokeOnMainThread( async () =>
                        {
                            switch (walletStatus)
                            {
                                case WalletStatus.added:
                                    Console.WriteLine("Attestation Wallet pass added successfully.");
                                    break;
                                case WalletStatus.replaced:
                                    Console.WriteLine("Attestation Wallet pass replaced successfully.");
                                    await App.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.Pass_updated_successfully_in_wallet, "OK");
                                    break;
                                case WalletStatus.failed:
                                    Console.WriteLine("Attestation Wallet pass failed to add.");
                                    await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_adding_pass_to_Wallet_App, "OK");
                                    break;
                                case WalletStatus.notSupported:
                                    Console.WriteLine("Attestation Wallet pass not supported device.");
                                    break;
                            }
                        });

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("WalletPassHelper - DownloadAndAddPassToWalletForAttestationAsync : Error - " + ex.ToString());
                Crashes.TrackError(ex);
            }
            return false;
        }

        /// <summary>
        /// Writes the pass bytes to a single fixed file, replacing any previous pass, then asks
        /// AddPassByUrlAsync to add it. Outside iOS that call returns failed, which the callers
        /// turn into an error alert.
        /// </summary>
        async Task<WalletStatus> SaveAndAddPassFileAsync(byte[] passBytes) 
        {
            WalletStatus walletStatus;
            try
            {
                // Every pass shares this one file name, so each save overwrites the previous pass
                // file.
                var passFileName = "vnd.apple.pkpass";
                string passFileUrl = Path.Combine((Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)), 
                                                       passFileName);

                if (File.Exists(passFileUrl))
                {
                    File.Delete(passFileUrl);
                }

                using (Stream fs = new FileStream(passFileUrl, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(passBytes, 0, passBytes.Length);                    
                }

                walletStatus = await AddPassByUrlAsync(passFileUrl);
            }
            catch (Exception ex)
            {
                Console.WriteLine("WalletPassHelper - SaveAndAddPassFileAsync : Error - " + ex.ToString());
                Crashes.TrackError(ex);

                // An exception while writing or adding is reported to callers as added.
                walletStatus = WalletStatus.added;
            }

            return walletStatus;
        }

        /// <summary>
        /// Opens the target with FileMode.Create and FileShare.None, so an existing file is
        /// truncated and no other handle can open it during the download.
        /// </summary>
        Stream OpenStream(string path)
            => new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize);
    }
}
