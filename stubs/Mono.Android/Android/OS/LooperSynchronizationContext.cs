// Stands in for the main-thread synchronization context Xamarin.Android installs: continuations go back to the looper.
using System.Threading;
using Android.App;

namespace Android.OS
{
    internal sealed class LooperSynchronizationContext : SynchronizationContext
    {
        private readonly Looper _looper;

        public LooperSynchronizationContext(Looper looper)
        {
            _looper = looper;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _looper.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            ActivityLauncher.RunOnMainThread(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
