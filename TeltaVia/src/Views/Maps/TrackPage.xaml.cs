/*
 * Gives the page's MapContainer to its view model, keeping any container it already has, and asks
 * it to prepare the track on every appearance, after a short delay.
 */
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using TeltaVia.ViewModels.Maps;
using TeltaVia.Views.Common;


namespace TeltaVia.Views.Maps
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TrackPage : BaseContentPage<TrackPageViewModel>
	{
		public TrackPage ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Null when the binding context is missing or of another type.
		/// </summary>
		public TrackPageViewModel TrackPageViewModel => BindingContext as TrackPageViewModel;
		
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			await Task.Delay(50);

			if (TrackPageViewModel == null)
			{
				return;
			}

			if (TrackPageViewModel.MapContainer == null)
			{
				TrackPageViewModel.MapContainer = MapContainer;
			}

			TrackPageViewModel.PrepareTrack();
		}
	}
}
