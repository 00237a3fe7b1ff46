/*
 * Implements the OIDC client's browser by opening the login URL in a Chrome Custom Tab. It
 * completes when OidcCallbackActivity reports the redirect URL. Each InvokeAsync subscribes a
 * one-shot callback to the static OidcCallbackActivity.Callbacks event. It returns a task that
 * receives that URL as the BrowserResult response.
 */
using Android.App;
using IdentityModel.OidcClient.Browser;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.Browser.CustomTabs;
using Android.Graphics;
using System;
using Xamarin.Forms;
using Plugin.CurrentActivity;
using RenlaVik.Droid.Services;

[assembly: Dependency(typeof(ChromeCustomTabsBrowser))]
namespace RenlaVik.Droid.Services
{
    internal class ChromeCustomTabsBrowser : IBrowser
    {
        readonly Activity _context;
        readonly CustomTabsActivityManager _manager;

        /// <summary>
        /// The Forms dependency service needs this parameterless constructor. It binds to whichever
        /// activity is current when the instance is created.
        /// </summary>
        public ChromeCustomTabsBrowser() : this(CrossCurrentActivity.Current.Activity)
        {

        }

        public ChromeCustomTabsBrowser(Activity context)
        {
            _context = context;
            _manager = new CustomTabsActivityManager(_context);
        }

        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default(CancellationToken))
        {
            var task = new TaskCompletionSource<BrowserResult>();

            var builder = new CustomTabsIntent.Builder(_manager.Session)
                        .SetToolbarColor(Android.Graphics.Color.Argb(1, 255, 255, 255))
                        .SetShowTitle(true)
                        .EnableUrlBarHiding();
            var customTabsIntent = builder.Build();

            // NoHistory removes the tab from the back stack once the user leaves it, for example
            // when the redirect returns to the app.
            customTabsIntent.Intent.AddFlags(Android.Content.ActivityFlags.NoHistory);

            Action<string> callback = null;
            CancellationTokenRegistration registration = default(CancellationTokenRegistration);

            callback = url =>
            {
                // The callback unsubscribes itself and disposes the cancellation registration, so
                // a later redirect or cancel cannot reach this task. TrySetResult also ignores a
                // second completion.
                OidcCallbackActivity.Callbacks -= callback;
                registration.Dispose();
                task.TrySetResult(new BrowserResult { Response = url });
            };

            OidcCallbackActivity.Callbacks += callback;

            // Cancelling removes the callback and cancels the task. If the redirect has already
            // arrived, TrySetCanceled does nothing.
            registration = cancellationToken.Register(() =>
            {
                OidcCallbackActivity.Callbacks -= callback;
                task.TrySetCanceled(cancellationToken);
            });

            customTabsIntent.LaunchUrl(_context, Android.Net.Uri.Parse(options.StartUrl));
            // The task completes on redirect or when the token is cancelled; closing the tab leaves
            // it pending.
            return task.Task;
        }
    }
}
