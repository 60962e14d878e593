/*
 * Ties the map view's appearance to its view model: appearing resumes the TrackListMapViewModel
 * and disappearing pauses it, with each step skipped when no such view model is bound.
 */
using System.Threading.Tasks;
using TeltaVia.ViewModels.Maps;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Maps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackListMapView : MapContentView
    {
        public TrackListMapView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null whenever BindingContext is unset or is of another type.
        /// </summary>
        public TrackListMapViewModel ViewModel => BindingContext as TrackListMapViewModel;

        public async override void OnAppearing()
        {
            base.OnAppearing();

            // Up to two 50 ms waits give BindingContext a chance to become a TrackListMapViewModel
            // before resuming is given up.
            await Task.Delay(50);

            if (ViewModel == null)
                await Task.Delay(50);

            if (ViewModel == null)
                return;

            await ViewModel.ResumeAsync();
        }

        public async override void OnDisappearing()
        {
            base.OnDisappearing();

            // With no view model bound there is nothing to pause.
            if (ViewModel == null)
                return;

            await ViewModel.PauseAsync();
        }
    }
}
