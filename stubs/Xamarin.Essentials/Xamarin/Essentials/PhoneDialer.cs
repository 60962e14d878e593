// Stands in for Xamarin.Essentials.PhoneDialer (Android build): the dialer request is recorded (StandIn.Requests).
using System;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            StandIn.Record("PhoneDialer.Open", number);
        }
    }
}
