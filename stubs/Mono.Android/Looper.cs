// Stand-in for Android's main-thread Looper and Handler: one thread runs the posted actions in order, with a
// SynchronizationContext so that awaits on it come back to it, as on Android's UI thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public sealed class Looper
    {
        static readonly Lazy<Looper> main = new Lazy<Looper>(() => new Looper("main"));

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        Looper(string name)
        {
            thread = new Thread(Loop) { IsBackground = true, Name = name };
            thread.Start();
        }

        public static Looper MainLooper => main.Value;

        public static Looper MyLooper() => MainLooper.IsCurrentThread ? MainLooper : null;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        /// <summary>
        /// Exceptions that escaped an action on this thread; on a device each would end the app.
        /// </summary>
        public List<Exception> UncaughtExceptions { get; } = new List<Exception>();

        public void Post(Action action) => queue.Add(action);

        public void PostDelayed(Action action, long delayMillis)
        {
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, delayMillis))).ContinueWith(_ => Post(action));
        }

        /// <summary>
        /// Runs the function on this thread and gives its result, for code outside the app (the
        /// launcher, tests) that plays the system's part.
        /// </summary>
        public Task<T> InvokeAsync<T>(Func<T> function)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(function()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        public Task InvokeAsync(Action action) => InvokeAsync(() => { action(); return true; });

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    lock (UncaughtExceptions)
                        UncaughtExceptions.Add(e);
                    Console.Error.WriteLine("Uncaught exception on the main thread: " + e);
                }
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper) { this.looper = looper; }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                    d(state);
                else
                    looper.InvokeAsync(() => d(state)).Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper looper;

        public Handler(Looper looper) { this.looper = looper; }

        public bool Post(Action action) { looper.Post(action); return true; }

        public bool PostDelayed(Action action, long delayMillis) { looper.PostDelayed(action, delayMillis); return true; }
    }
}
