// Stand-in for Microsoft.Identity.Client's Android-only types (its netstandard build lacks them).
using System;
using Android.App;
using Android.Content;

namespace Microsoft.Identity.Client
{
    /// <summary>
    /// Hands an activity result to an interactive sign-in; none runs through an activity here.
    /// </summary>
    public static class AuthenticationContinuationHelper
    {
        public static void SetAuthenticationContinuationEventArgs(int requestCode, Result resultCode, Intent data) =>
            Console.WriteLine("MSAL: activity result " + requestCode + " " + resultCode);
    }

    /// <summary>
    /// The activity a browser's sign-in redirect reaches.
    /// </summary>
    public class BrowserTabActivity : Activity
    {
        public BrowserTabActivity()
        {
        }
    }
}
