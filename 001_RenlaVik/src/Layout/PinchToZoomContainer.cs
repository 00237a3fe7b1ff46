using System;
using Xamarin.Forms;

namespace RenlaVik.Layout
{
    /// <summary>
    /// Holds one view (an image) that the user can zoom with two fingers, from its own size up to
    /// four times that.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        const double MaxScale = 4;

        double _startScale = 1;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
            {
                return;
            }

            if (e.Status == GestureStatus.Started)
            {
                _startScale = Content.Scale;
                Content.AnchorX = e.ScaleOrigin.X;
                Content.AnchorY = e.ScaleOrigin.Y;
            }
            else if (e.Status == GestureStatus.Running)
            {
                // e.Scale is the change since the last update.
                _startScale = Math.Max(1, Math.Min(MaxScale, _startScale * e.Scale));
                Content.Scale = _startScale;
            }
        }
    }
}
