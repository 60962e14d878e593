/*
 * Shows one event's location on a Google map inside MapContainer. The map is built on the page's
 * first useful appearance and re-centred on later ones. OnAppearing checks that there is an event
 * with a real position, then calls CreateMap if Map is still null or UpdateMap if it exists. Both
 * paths move the camera using the geo provider's camera update for the event position, then call
 * UpdateMapPins. That method replaces all pins with a single pin labelled by the cached address.
 * Failures in either path are logged and shown to the user as a toast.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using TeltaVia.Services.Geo;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Events;
using TeltaVia.Views.Common;


namespace TeltaVia.Views.Events
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EventMapPage : BaseContentPage<EventMapViewModel>
	{
		private readonly ICachingGeoProvider _geoProvider;
		private readonly IToastPresenter _toastPresenter;

		private const string NullPositionAddress = "null address";


		public EventMapPage()
		{
			InitializeComponent();
		}

		public EventMapPage(
			ICachingGeoProvider geoProvider,
			IToastPresenter toastPresenter)
		{
			InitializeComponent();

			_geoProvider = geoProvider;
			_toastPresenter = toastPresenter;
		}

		
		private EventMapViewModel EventMapViewModel => ViewModel;
		private EventViewModel EventViewModel => EventMapViewModel?.EventViewModel;

		
		private Xamarin.Forms.GoogleMaps.Map Map { get; set; }
		
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Short pause before reading the view model, as on the other map pages: the event is
			// handed to it after the page is shown.
			await Task.Delay(50);

			if (EventMapViewModel == null || EventViewModel == null)
			{
				return;
			}

			// Coordinates within 0.0001 of zero on both axes, such as 0.00005 and -0.00002, are
			// treated as no location, so the map is neither created nor moved.
			if (Math.Abs(EventViewModel.Latitude) < 0.0001 && Math.Abs(EventViewModel.Longitude) < 0.0001)
			{
				return;
			}
			
			// Map is kept between appearances, so later visits animate the existing map instead of
			// adding a second one.
			if (Map != null)
			{
				UpdateMap(EventViewModel);
			}
			else
			{
				CreateMap(EventViewModel);
			}
		}
		
		/// <summary>
		/// As async void it cannot be awaited by OnAppearing, so every exception is caught here
		/// rather than escaping the call.
		/// </summary>
		private async void UpdateMap(EventViewModel eventViewModel)
		{
			if (Map == null)
			{
				return;
			}

			try
			{
				var eventPosition = new Position(eventViewModel.Latitude, eventViewModel.Longitude);
				var cameraUpdate = _geoProvider.GetCameraUpdate(eventPosition);

				await Map.AnimateCamera(cameraUpdate);
				await UpdateMapPins(eventPosition);
			}
			catch (Exception ex)
			{
				_log.Error(ex.Message, null);
				_toastPresenter.ShowToast(ex.Message);
			}
		}

		private async void CreateMap(EventViewModel eventViewModel)
		{
			if (Map != null)
			{
				return;
			}

			try
			{
				var eventPosition = new Position(eventViewModel.Latitude, eventViewModel.Longitude);
				var initialCameraUpdate = _geoProvider.GetCameraUpdate(eventPosition);

				// The initial camera update puts the map on the event before it is first shown, so
				// no animation is needed here.
				Map = new Xamarin.Forms.GoogleMaps.Map
				{
					InitialCameraUpdate = initialCameraUpdate
				};
			
				MapContainer.Children.Add(Map);
				
				// Forces the container to lay out the newly added map child immediately.
				MapContainer.ForceLayout();
				
				await UpdateMapPins(eventPosition);
			}
			catch (Exception ex)
			{
				_log.Error(ex.Message, null);
				_toastPresenter.ShowToast(ex.Message);
			}
		}

		private async Task UpdateMapPins(Position pinPosition)
		{
			if (Map == null)
			{
				return;
			}

			var address = await _geoProvider.GetPositionAddressCached(pinPosition.Latitude,
				pinPosition.Longitude, true);

			// Clearing after the address lookup and before adding leaves exactly one pin, at the
			// latest position.
			Map.Pins.Clear();

			var pin = new Pin
			{
				Type = PinType.Place,
				Label = address ?? NullPositionAddress,
				Position = pinPosition
			};

			Map.Pins.Add(pin);
		}
	}
}
