// Stand-in for Xamarin.Forms.PinchZoomImage's PinchZoom: the pinch is a gesture of the renderer,
// which a screen without touch does not have, so the view only holds its content.
namespace Xamarin.Forms.PinchZoomImage
{
    /// <summary>
    /// A view that shows its Content (zooming it is the renderer's part).
    /// </summary>
    public class PinchZoom : ContentView
    {
    }
}
