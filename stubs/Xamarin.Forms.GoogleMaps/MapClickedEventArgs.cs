// Stand-in for the Xamarin.Forms.GoogleMaps package: a tap on the map.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position point)
        {
            Point = point;
        }

        public Position Point { get; }
    }
}
