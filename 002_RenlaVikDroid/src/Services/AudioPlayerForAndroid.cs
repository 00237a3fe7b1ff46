/*
 * Measures an audio file's length in seconds by preparing a MediaPlayer on it and reading its
 * duration. It returns 0 when the file is missing or cannot be read.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;
using RenlaVik.Services;
using System.IO;
using Android.Media;

[assembly: Xamarin.Forms.Dependency(typeof(RenlaVik.Droid.Services.AudioPlayerForAndroid))]
namespace RenlaVik.Droid.Services
{
    public class AudioPlayerForAndroid : IPlayService
    {
        MediaPlayer mediaPlayer;
        public double GetDuration(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    mediaPlayer = new MediaPlayer();
                    mediaPlayer.SetDataSource(filePath);
                    mediaPlayer.Prepare();
                    // Duration is in milliseconds, so 2500 gives 2.5. The finally block still
                    // releases the player after this return.
                    return mediaPlayer.Duration / 1000d;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                mediaPlayer?.Release();
                mediaPlayer = null;
            }
            return 0d;
        }
    }
}
