// Stand-in for the Xamarin.Forms.GoogleMaps package: a tap on the my-location button; Handled skips the map's own reaction.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public class MyLocationButtonClickedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
}
