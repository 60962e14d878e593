// Stand-in for the Xamarin.Forms.GoogleMaps package: the map view, keeping its pins and shapes with no drawing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    /// <summary>
    /// Pins and shapes are plain mutable lists. Nothing is drawn, so a camera move has nothing to
    /// wait for: the task of AnimateCamera is already complete. The Send* methods are the map's
    /// input side: they raise the events a user's touch would.
    /// </summary>
    public class Map : View
    {
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public IList<Polyline> Polylines { get; } = new ObservableCollection<Polyline>();

        public IList<Polygon> Polygons { get; } = new ObservableCollection<Polygon>();

        public IList<Circle> Circles { get; } = new ObservableCollection<Circle>();

        public UiSettings UiSettings { get; } = new UiSettings();

        public bool MyLocationEnabled { get; set; }

        /// <summary>
        /// The camera the map starts with.
        /// </summary>
        public CameraUpdate InitialCameraUpdate { get; set; }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public event EventHandler<PinClickedEventArgs> PinClicked;

        public event EventHandler<PinDragEventArgs> PinDragStart;

        public event EventHandler<PinDragEventArgs> PinDragging;

        public event EventHandler<MyLocationButtonClickedEventArgs> MyLocationButtonClicked;

        public Task AnimateCamera(CameraUpdate cameraUpdate)
        {
            return Task.CompletedTask;
        }

        public void SendMapClicked(Position point)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(point));
        }

        /// <summary>
        /// Returns whether a handler marked the tap handled.
        /// </summary>
        public bool SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            return args.Handled;
        }

        public void SendPinDragStart(Pin pin)
        {
            PinDragStart?.Invoke(this, new PinDragEventArgs(pin));
        }

        /// <summary>
        /// The pin is moved to the new position before the handlers run, as a drag does.
        /// </summary>
        public void SendPinDragging(Pin pin, Position position)
        {
            pin.Position = position;
            PinDragging?.Invoke(this, new PinDragEventArgs(pin));
        }

        /// <summary>
        /// Returns whether a handler marked the click handled.
        /// </summary>
        public bool SendMyLocationButtonClicked()
        {
            var args = new MyLocationButtonClickedEventArgs();
            MyLocationButtonClicked?.Invoke(this, args);
            return args.Handled;
        }
    }
}
