/*
 * Declares two parameterless calls that play sound through the speaker or the earpiece.
 */
namespace RenlaVik.Services
{
    public interface IAudioService
    {
        void PlaySoundThroughSpeaker();
        void PlaySoundThroughEarPiece();
    }
}
