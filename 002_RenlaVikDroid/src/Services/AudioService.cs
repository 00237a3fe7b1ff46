/*
 * Registers this class with the Xamarin.Forms dependency service as the Android implementation of
 * IAudioService, so shared code resolves it by interface.
 */
using Android.Content;
using Android.Media;
using RenlaVik.Services;

[assembly: Xamarin.Forms.Dependency(typeof(RenlaVik.Droid.Services.AudioService))]
namespace RenlaVik.Droid.Services
{
    public class AudioService : IAudioService
    {

        public AudioService() { }

        public void PlaySoundThroughSpeaker()
        {

           
        }

        public void PlaySoundThroughEarPiece()
        {
           
        }
    }
}
