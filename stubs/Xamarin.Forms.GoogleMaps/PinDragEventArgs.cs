// Stand-in for the Xamarin.Forms.GoogleMaps package: a marker being dragged.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public class PinDragEventArgs : EventArgs
    {
        public PinDragEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }
}
