using System;
using System.Globalization;
using Android.App;
using RenlaVik.Droid;
using RenlaVik.Settings;
using RenlaVik.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RenlaVik.Tests
{
    /// <summary>
    /// The Android head's own work on the app as the host starts it: a scheduled push
    /// and the notification permission. The push, its tap, the files and the sign-in callback are
    /// in the tests of the jobs that use them.
    /// </summary>
    [Collection(StandInServerCollection.Name)]
    public class AndroidHeadTests
    {
        /// <summary>
        /// A push with a future ScheduledTime sets an alarm instead of showing; at its time the
        /// alarm's receiver posts the notification.
        /// </summary>
        [Fact]
        public void ScheduledPushShowsItsNotificationAtItsTime()
        {
            using (var host = AppHost.Installed())
            {
                host.WaitFor(() => host.Page is LoginPage);
                var time = DateTime.UtcNow.AddSeconds(3).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                host.Run("push body=Time for your daily screening " + AdminSettings.IsScheduledKey + "=true " + AdminSettings.ScheduledTimeKey + "=" + time);
                Assert.Single(AlarmManager.Scheduled);
                Assert.DoesNotContain("Time for your daily screening", host.Run("show"));
                host.WaitFor(() => host.Run("show").Contains("Notification \"Time for your daily screening\""));
                Assert.Equal(MainActivity.CHANNEL_LOCAL_ID, NotificationManager.Posted.Find(n => n.ContentText == "Time for your daily screening").ChannelId);
                Assert.Empty(AlarmManager.Scheduled);
            }
        }

        /// <summary>
        /// On Android 13 the notification permission is requested; the answer reaches the handler
        /// the app gave.
        /// </summary>
        [Fact]
        public void NotificationPermissionAnswerReachesTheHandler()
        {
            using (var host = AppHost.Installed())
            {
                host.WaitFor(() => host.Page is LoginPage);
                bool? granted = null;
                MainLoop.Instance.Send(_ => DependencyService.Get<INotificationManager>().InitializePermission(result => granted = result), null);
                host.WaitFor(() => granted != null);
                Assert.True(granted);
            }
        }
    }
}
