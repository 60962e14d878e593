// Stands in for Android.OS.Looper (Mono.Android): the app's main thread, one thread that runs posted work in order.
// Work that starts on it continues on it after an await (its SynchronizationContext posts back to it).
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.App;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Lazy<Looper> Main = new Lazy<Looper>(() => new Looper(), LazyThreadSafetyMode.ExecutionAndPublication);

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly object _idleGate = new object();
        private readonly Thread _thread;
        private int _busy;

        private Looper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public static Looper MainLooper => Main.Value;

        public static Looper MyLooper()
        {
            return Main.IsValueCreated && Thread.CurrentThread == Main.Value._thread ? Main.Value : null;
        }

        internal void Post(Action action)
        {
            lock (_idleGate)
                _busy++;
            _queue.Add(action);
        }

        /// <summary>Waits until nothing posted is waiting or running.</summary>
        internal void WaitIdle()
        {
            lock (_idleGate)
            {
                while (_busy > 0)
                    Monitor.Wait(_idleGate);
            }
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // On a phone an exception on the main thread ends the app; here it is kept for the run to see.
                    ActivityLauncher.Crash(e);
                }
                finally
                {
                    lock (_idleGate)
                    {
                        if (--_busy == 0)
                            Monitor.PulseAll(_idleGate);
                    }
                }
            }
        }
    }
}
