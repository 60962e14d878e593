/*
 * Hands the view's map container to its view model and resumes the view model when the view
 * appears, then pauses it when the view disappears. Both hooks do nothing when the binding context
 * is not that view model type.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using TeltaVia.ViewModels.Maps;

namespace TeltaVia.Views.Maps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicePositionMapView : MapContentView
    {
        public DevicePositionMapView()
        {
            InitializeComponent();
        }

        public DevicePositionMapViewModel ViewModel => BindingContext as DevicePositionMapViewModel;

        public override async void OnAppearing()
        {
            base.OnAppearing();

            // Waits 50 ms before reading ViewModel, so this hook returns to its caller first.
            await Task.Delay(50);

            if (ViewModel == null)
            {
                return;
            }

            // Only the first appearance sets the container, so later appearances keep the one the
            // view model already holds.
            if(ViewModel.MapContainer == null)
            {
                ViewModel.MapContainer = MapContainer;
            }

            await ViewModel.ResumeAsync();
        }

        public override async void OnDisappearing()
        {
            base.OnDisappearing();

            if (ViewModel == null)
            {
                return;
            }

            await ViewModel.PauseAsync();
        }
    }
}
