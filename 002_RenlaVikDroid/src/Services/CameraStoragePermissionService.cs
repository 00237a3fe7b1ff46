/*
 * Checks and requests camera and read-storage permissions for the current activity. The two
 * Request methods call the completion handler only when the answer is already known. They pass
 * true if the permission is granted, or false if Android says a rationale should be shown.
 * Otherwise they ask the system, and the user's choice goes to the activity's permission-result
 * callback under request code 102 for the camera or 103 for storage. The Open methods ask again
 * without checking first, and gallery requests reuse the storage check.
 */
using System;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;
using RenlaVik.Services;

[assembly: Xamarin.Forms.Dependency(typeof(RenlaVik.Droid.Services.CameraStoragePermissionService))]
namespace RenlaVik.Droid.Services
{
    public class CameraStoragePermissionService : ICameraStoragePermissionService
    {
        public CameraStoragePermissionService()
        {
        }

        public void RequestCameraPermissionAsync(Action<bool> completionHandler)
        {
            try
            {
                if (ContextCompat.CheckSelfPermission(CrossCurrentActivity.Current.AppContext, Android.Manifest.Permission.Camera) != global::Android.Content.PM.Permission.Granted)
                {
                    // ShouldShowRequestPermissionRationale is true after an earlier denial. The
                    // handler then gets false and no dialog appears, leaving the caller to explain
                    // or to call OpenCameraPermissionAsync.
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(CrossCurrentActivity.Current.Activity, Android.Manifest.Permission.Camera))
                    {
                        completionHandler(false);
                    }
                    else
                    {
                        // The handler is not called on this path; the result comes back through
                        // the activity with request code 102.
                        ActivityCompat.RequestPermissions(CrossCurrentActivity.Current.Activity,
                                                              new string[] { Android.Manifest.Permission.Camera },
                                                              102);
                    }
                }
                else
                {
                    completionHandler(true);
                }
            }
            catch (Exception ex)
            {
                // After an error the handler is never called, so a caller waiting on it gets no
                // answer.
                Crashes.TrackError(ex);
            }
        }

       

        public void RequestStoragePermissionAsync(Action<bool> completionHandler)
        {
            try
            {
                if (ContextCompat.CheckSelfPermission(CrossCurrentActivity.Current.AppContext, Android.Manifest.Permission.ReadExternalStorage) != global::Android.Content.PM.Permission.Granted)
                {
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(CrossCurrentActivity.Current.Activity, Android.Manifest.Permission.ReadExternalStorage))
                    {
                        completionHandler(false);
                    }
                    else
                    {
                        ActivityCompat.RequestPermissions(CrossCurrentActivity.Current.Activity,
                                       new string[] { Android.Manifest.Permission.ReadExternalStorage },
                                       103);
                    }
                }
                else
                {
                    completionHandler(true);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Gallery requests reuse the storage check unchanged, so they share its
        /// ReadExternalStorage permission and request code 103.
        /// </summary>
        public void RequestGalleryPermissionAsync(Action<bool> completionHandler)
        {
            RequestStoragePermissionAsync(completionHandler);
        }
        /// <summary>
        /// Requests camera permission directly, without checking the current state first.
        /// </summary>
        public void OpenCameraPermissionAsync()
        {
            try
            {
                ActivityCompat.RequestPermissions(CrossCurrentActivity.Current.Activity,
                                                              new string[] { Android.Manifest.Permission.Camera },
                                                              102);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        public void OpenStoragePermissionAsync()
        {
            try
            {
                // Uses the same request code 103 as RequestStoragePermissionAsync, so the
                // activity's result callback cannot tell these two callers apart.
                ActivityCompat.RequestPermissions(CrossCurrentActivity.Current.Activity,
                                          new string[] { Android.Manifest.Permission.ReadExternalStorage },
                                               103);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
