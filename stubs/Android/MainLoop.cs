// Stand-in for Android's main thread (its Looper): one thread runs the app's work one item at a
// time. NOT an Android API: the host program (stubs/AndroidHost) and the tests run it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The main loop: a queue of work run in order on the thread that calls Run. It is that
    /// thread's SynchronizationContext, so awaits in the app come back to it. It counts the async
    /// void methods (commands, event handlers) that run, so a caller can wait until the app has
    /// nothing left to do.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        #region Fields
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly object _lock = new object();
        private int _busy;
        private int _operations;
        private Thread _thread;
        #endregion

        #region Properties
        /// <summary>
        /// The loop that runs (or will run) the app.
        /// </summary>
        public static MainLoop Instance { get; private set; }

        /// <summary>
        /// Runs after each item of work (the screen looks whether the shown page changed).
        /// </summary>
        internal static Action AfterEach { get; set; }

        /// <summary>
        /// Tells whether the app waits on the user (an alert or prompt on the screen): work that
        /// waits on the user does not keep the loop busy.
        /// </summary>
        internal static Func<bool> WaitsOnUser { get; set; }

        public bool IsLoopThread => Thread.CurrentThread == _thread;
        #endregion

        public MainLoop()
        {
            Instance = this;
        }

        #region Methods
        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_lock)
            {
                _busy++;
            }
            try
            {
                _queue.Add(() => d(state));
            }
            catch (InvalidOperationException)
            {
                // The loop has quit: the work is dropped, as on an ended process.
                Done(ref _busy);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsLoopThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(_ => { try { d(state); } finally { done.Set(); } }, null);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted()
        {
            lock (_lock)
            {
                _operations++;
            }
        }

        public override void OperationCompleted() => Done(ref _operations);

        /// <summary>
        /// Runs the queued work on this thread until Quit.
        /// </summary>
        public void Run()
        {
            _thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            foreach (var work in _queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                    AfterEach?.Invoke();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unhandled exception on the main thread: " + ex);
                }
                finally
                {
                    Done(ref _busy);
                }
            }
        }

        public void Quit() => _queue.CompleteAdding();

        /// <summary>
        /// Waits until no work is queued or running and no async void method is under way (or
        /// what is under way waits on the user); false when the timeout passes first.
        /// </summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            lock (_lock)
            {
                while (_busy > 0 || (_operations > 0 && WaitsOnUser?.Invoke() != true && !_queue.IsAddingCompleted))
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return false;
                    }
                    Monitor.Wait(_lock, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
                }
                return true;
            }
        }

        private void Done(ref int counter)
        {
            lock (_lock)
            {
                counter--;
                Monitor.PulseAll(_lock);
            }
        }
        #endregion
    }
}
