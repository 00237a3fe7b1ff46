/*
 * Asks the notification manager registered with DependencyService to set up notification
 * permission and ignores the result. Any exception, including one caused by no implementation
 * being registered, is only written to the console.
 */
using System;
using Xamarin.Forms;
using RenlaVik.Resx;
using RenlaVik.Settings;

namespace RenlaVik.Helpers
{
    public class NotificationHelper
    {
        public NotificationHelper()
        {
        }

        public static void CheckNotificationPermission()
        {
            try
            {
                DependencyService.Get<INotificationManager>().InitializePermission(
                    result =>
                    {
                    });
            }
            catch(Exception e)
            {
                Console.WriteLine("CheckNotificationPermission pra error: " + e.ToString());
            }
        }

    }
}
