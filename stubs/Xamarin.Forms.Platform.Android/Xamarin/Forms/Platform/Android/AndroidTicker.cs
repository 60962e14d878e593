// Stands in for the animation ticker of Xamarin.Forms.Platform.Android: ticks every 16 ms on the main thread while
// animations run, so they play out and complete.
using System.Threading;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class AndroidTicker : Ticker
    {
        private static readonly Handler MainHandler = new Handler(Looper.MainLooper);

        private Timer _timer;

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => MainHandler.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
