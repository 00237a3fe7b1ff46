/*
 * Reports whether the app can show notifications and opens the system settings screens where the
 * user can change that. On Android 8 and later, both the app-wide switch and the main channel's
 * importance are checked. On 7.x the compat manager's app-wide switch is used. On older versions,
 * or after any error, the answer is true.
 */
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views.InputMethods;
using AndroidX.Core.App;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;
using System;
using RenlaVik.Settings;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RenlaVik.Droid.Services.NotificationStatusChecker))]
namespace RenlaVik.Droid.Services
{
    public class NotificationStatusChecker : INotificationStatusCheck
    {
        public bool AreNotificationsEnabled()
        {
            try
            {
               var context = global::Android.App.Application.Context;
                // API level 26 added notification channels, so a user can block the main channel
                // while the app's notifications stay on.
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                    if (!notificationManager.AreNotificationsEnabled())
                    {
                        return false;
                    }
                    var notificationChannel = notificationManager.GetNotificationChannel(MainActivity.CHANNEL_MAIN_ID);
                    // if value from GetNotificationChannel is Muted, it means NotificationChannel is blocked
                    // A channel that has not yet been created returns null, which throws and ends
                    // in the catch returning true.
                    return notificationChannel.Importance != global::Android.App.NotificationImportance.None;
                }
                else
                {
                    // On API 24 and 25 only the app-wide setting exists; below 24 the method falls
                    // through to true.
                    if ((int)Build.VERSION.SdkInt >= 24 && (int)Build.VERSION.SdkInt < 26)
                    {
                        return NotificationManagerCompat.From(context).AreNotificationsEnabled();
                    }
                }
                
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return true;   
        }

        public void OpenSettingsApp()
        { 
           try{
              var context = global::Android.App.Application.Context;               
              var packageName =  context.PackageName;
              // Uses the running app's own package name, so the details page shown is this app's.
              Intent intent = new Intent(global::Android.Provider.Settings.ActionApplicationDetailsSettings);
              intent.AddFlags(ActivityFlags.NewTask);
              global::Android.Net.Uri uri = global::Android.Net.Uri.FromParts("package", packageName, null);
              intent.SetData(uri);
              context.StartActivity(intent);
             }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void OpenNetworkSettings(){
            try
            {
                var intent = new Intent(Android.Provider.Settings.ActionWirelessSettings);
                // Started from the Forms context without a NewTask flag, unlike the other settings
                // methods, which use the application context.
                Xamarin.Forms.Forms.Context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
