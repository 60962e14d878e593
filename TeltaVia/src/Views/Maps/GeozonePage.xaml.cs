/*
 * Lets the user edit a rectangular geozone on a Google map, given by two opposite corner
 * coordinates from the view model. On appearing, the page resumes the view model and builds the
 * map once, with a filled rectangle and two draggable corner pins. Dragging a pin writes its
 * position back into the Coordinate it carries, and clicking the map asks the view model to
 * replace the zone; both then redraw the rectangle. Messages from the view model carrying a
 * coordinate pair move the camera to fit those corners.
 */
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using TeltaVia.Models.Geo;
using TeltaVia.Services.Geo;
using TeltaVia.Services.Image;
using TeltaVia.Views.Common;
using TeltaVia.ViewModels.Maps;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace TeltaVia.Views.Maps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeozonePage : BaseContentPage<GeozonePageViewModel>
    {
        private readonly ICachingGeoProvider _geoProvider;
        private readonly IImageResourceProvider _imageResourceProvider;
        public Map Map { get; set; }
        private GeozonePageViewModel _viewModel;

        public GeozonePage(ICachingGeoProvider geoProvider, IImageResourceProvider imageResourceProvider)
        {
            InitializeComponent();
            _geoProvider = geoProvider;
            _imageResourceProvider = imageResourceProvider;

            // The message array must hold at least two coordinates; the first two become the
            // corners of the camera bounds.
            MessagingCenter.Instance.Subscribe<GeozonePageViewModel, Coordinate[]>(this, nameof(GeozonePageViewModel),
                async (sender, points) =>
                {
                   
                    var bounds = new Bounds(new Position(points[0].Latitude, points[0].Longitude),
                        new Position(points[1].Latitude, points[1].Longitude));
                    await Map.AnimateCamera(_geoProvider.GetCameraUpdate(bounds));
                });
        }
        public GeozonePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts BindingContext on first access and keeps that result, so a later BindingContext
        /// change is not picked up.
        /// </summary>
        public GeozonePageViewModel GeozonePageViewModel => _viewModel ??= (GeozonePageViewModel)BindingContext;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Waits 50 ms so the view model resumes and the map is built after the base appearing
            // logic has returned.
            await Task.Delay(50);
            await GeozonePageViewModel.ResumeAsync();
            CreateMap();
        }

        private void MapClicked(object sender, MapClickedEventArgs e)
        {
            // Pins 0 and 1 were added in the same order as points 0 and 1, so each index moves the
            // matching corner.
            GeozonePageViewModel.ReplaceGeozone(new Coordinate(e.Point.Latitude, e.Point.Longitude));
            var points = GeozonePageViewModel.Points;
            if (points == null)
                return;
            Map.Pins[0].Position = new Position(points[0].Latitude, points[0].Longitude);
            Map.Pins[1].Position = new Position(points[1].Latitude, points[1].Longitude);
            DrawGeozoneShape(points);
        }

        private void CreateMap()
        {
            // Builds the map only once per page, so repeated appearances keep the same map and
            // handlers. If Points is still null, no map is made and a later appearance tries
            // again.
            if (Map != null)
                return;
            var points = GeozonePageViewModel.Points;
            if (points == null)
                return;
            var cameraUpdate = _geoProvider.GetCameraUpdate(new Position(points[0].Latitude, points[0].Longitude),
                new Position(points[1].Latitude, points[1].Longitude));
            Map = new Map
            {
                InitialCameraUpdate = cameraUpdate
            };
            MapContainer.Children.Add(Map);
            MapContainer.ForceLayout();
            DrawGeozoneShape(points);
            var markerImage = _imageResourceProvider.GetStreamFromResourceImage("geozone_corner_pin");
            var icon = Xamarin.Forms.GoogleMaps.BitmapDescriptorFactory.FromStream(markerImage);
            var pin = new Pin
            {
                Icon = icon,
                Label = string.Empty,
                IsDraggable = true,
                Position = new Position(points[0].Latitude, points[0].Longitude),
                Type = PinType.Place,
                Anchor = new Point(0.5, 0.5),
                Tag = points[0]
            };
            Map.Pins.Add(pin);

            var pin2 = new Pin()
            {
                Icon = icon,
                Label = string.Empty,
                IsDraggable = true,
                Position = new Position(points[1].Latitude, points[1].Longitude),
                Type = PinType.Place,
                Anchor = new Point(0.5, 0.5),
                Tag = points[1]
            };

            Map.Pins.Add(pin2);

            Map.PinDragStart += StartDraggingPin;
            Map.MapClicked += MapClicked;
            Map.PinClicked += PinClicked;
            Map.PinDragging += PinDragging;

        }

        private void PinClicked(object sender, PinClickedEventArgs e)
        {
            // Marks the click as handled so the library's default pin-click behavior does not run.
            e.Handled = true;
        }

        private void StartDraggingPin(object sender, PinDragEventArgs e)
        {
           
        }

        private void PinDragging(object sender, PinDragEventArgs e)
        {
            // Pins without a Coordinate tag skip the update, but the shape is still redrawn.
            var point = e.Pin.Tag as Coordinate;


            if (point != null)
            {
                point.Latitude = e.Pin.Position.Latitude;
                point.Longitude = e.Pin.Position.Longitude;
            }
            // Redraws from the view model's Points, which shows the drag only while they are the
            // same Coordinate instances the pins were tagged with.
            DrawGeozoneShape(GeozonePageViewModel.Points);
        }

        private void DrawGeozoneShape(Coordinate[] points)
        {
            // Alpha 160 of 255 makes the fill about 63% opaque.
            var polygon = new Polygon
            {
                FillColor = Color.FromRgba(48, 137, 205, 160),
                StrokeWidth = 2
            };


            // Clears any old polygon first, so a null point set leaves the map with no shape.
            Map.Polygons.Clear();

            if (points == null)
                return;

            // Builds an axis-aligned rectangle by mixing each corner's latitude with the other's
            // longitude. For example, corners (10,20) and (12,24) give the vertices (10,20),
            // (12,20), (12,24) and (10,24).
            polygon.Positions.Add(new Position(points[0].Latitude, points[0].Longitude));
            polygon.Positions.Add(new Position(points[1].Latitude, points[0].Longitude));
            polygon.Positions.Add(new Position(points[1].Latitude, points[1].Longitude));
            polygon.Positions.Add(new Position(points[0].Latitude, points[1].Longitude));

            Map.Polygons.Add(polygon);

        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            if (GeozonePageViewModel != null)
            {
                await GeozonePageViewModel.PauseAsync();
            }
        }
    }
}
