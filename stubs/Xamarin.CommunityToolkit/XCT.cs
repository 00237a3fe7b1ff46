// Stand-in for Xamarin.CommunityToolkit's XCT.Init: the real one makes the platform renderers of
// the toolkit load; this stand-in has none, so there is nothing to set up.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}
