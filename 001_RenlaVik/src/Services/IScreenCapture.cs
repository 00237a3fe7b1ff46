/*
 * Declares a call that captures a given Xamarin.Forms view into a byte array.
 */
using Xamarin.Forms;

namespace RenlaVik.Services
{
    public interface IScreenCapture
    {
        byte[] CaptureScreenAsync(View captureView);
    }
}
