// Stand-in for the Xamarin.Forms.GoogleMaps package: a tap on a marker; Handled skips the map's own reaction.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }

        public bool Handled { get; set; }
    }
}
