// Stand-in for Xamarin.Essentials MainThread: the main loop is StandInHost.MainContext.
using System;
using System.Threading;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Runs work on the main loop the host set; with none set, every thread counts as the main one.
    /// </summary>
    public static class MainThread
    {
        public static bool IsMainThread => StandInHost.MainContext == null || SynchronizationContext.Current == StandInHost.MainContext;

        /// <summary>
        /// Runs the action at once on the main thread (or when there is no main loop), else posts it
        /// to the main loop.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            var context = StandInHost.MainContext;
            if (context == null || SynchronizationContext.Current == context)
                action();
            else
                context.Post(_ => action(), null);
        }
    }
}
