// Stands in for Xamarin.Essentials.Vibration (Android build): a vibration is recorded (StandIn.Requests).
using System;

namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static void Vibrate()
        {
            Vibrate(TimeSpan.FromMilliseconds(500));
        }

        public static void Vibrate(double duration)
        {
            Vibrate(TimeSpan.FromMilliseconds(duration));
        }

        private static void Vibrate(TimeSpan duration)
        {
            StandIn.Record("Vibration.Vibrate", duration, false);
        }
    }
}
