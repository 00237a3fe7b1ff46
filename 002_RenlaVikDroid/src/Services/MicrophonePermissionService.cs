/*
 * Requests the record-audio permission through the current activity and reports the outcome to a
 * completion handler when it is known at once.
 */
using Android;
using Android.Content.PM;
using Android.Runtime;
using System;
using System.Diagnostics;
using RenlaVik.Services;
using RenlaVik.Droid.Services;
using Plugin.CurrentActivity;
using AndroidX.Core.App;
using Microsoft.AppCenter.Crashes;

[assembly: Xamarin.Forms.Dependency(typeof(RenlaVik.Droid.Services.MicrophonePermissionService))]
namespace RenlaVik.Droid.Services
{
	public class MicrophonePermissionService : IMicrophonePermissionService
	{
		public MicrophonePermissionService()
		{
		}

	
		/// <summary>
		/// The handler gets true if the permission is already granted and false when Android
		/// advises showing a rationale; when a system request is started instead, it is not called
		/// here and the answer goes to the activity's permission result for code 101. Exceptions
		/// are logged to App Center Crashes and leave the handler uncalled.
		/// </summary>
		public void RequestMicrophonePermissionAsync(Action<bool> completionHandler)
		{
			try
			{
				if ((AndroidX.Core.Content.ContextCompat.CheckSelfPermission(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext, Android.Manifest.Permission.RecordAudio) != Permission.Granted))
				{
					if (ActivityCompat.ShouldShowRequestPermissionRationale(CrossCurrentActivity.Current.Activity, Android.Manifest.Permission.RecordAudio))
					{
						completionHandler(false);
					}
					else
					{

						int requestPermissionCode = 101; // some integer
						ActivityCompat.RequestPermissions(CrossCurrentActivity.Current.Activity, new string[] { Android.Manifest.Permission.RecordAudio }, requestPermissionCode);
					}
				}
				else
				{
					// Already has permission
					completionHandler(true);

				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// Starts the system request without checking the current state or calling back; failures
		/// are only logged.
		/// </summary>
		public void OpenMicrophonePermissionAsync()
		{
			try
			{

				int requestPermissionCode = 101; // some integer
				ActivityCompat.RequestPermissions(CrossCurrentActivity.Current.Activity, new string[] { Android.Manifest.Permission.RecordAudio }, requestPermissionCode);


			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}
	}
}
