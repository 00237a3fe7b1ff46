/*
 * Renders a Forms view's native Android view into a bitmap and returns it as PNG bytes, or null if
 * the capture fails.
 */
using System;
using System.IO;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(RenlaVik.Droid.Services.ScreenCaptureService))]
namespace RenlaVik.Droid.Services
{
    public class ScreenCaptureService : IScreenCapture
    {
        public byte[] CaptureScreenAsync(Xamarin.Forms.View captureView)
        {

            try
            {
                var view = captureView.GetRenderer().View;
                var bitmap = getBitmapFromView(view);
                using (MemoryStream stream = new MemoryStream())
                {
                    // PNG is lossless, so the quality value 0 does not lower the image quality.
                    bitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
                    var bytes = stream.ToArray();
                    return bytes;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return null;
        }


        public Bitmap getBitmapFromView(Android.Views.View view)
        {
            //Define a bitmap with the same size as the view
            Bitmap returnedBitmap = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
            //Bind a canvas to it
            Canvas canvas = new Canvas(returnedBitmap);
            view.Draw(canvas);
            // return the bitmap
            return returnedBitmap;
        }
    }

}
