/*
 * Lets the user toggle a geozone's SMS and active flags. The values are copied into bindable
 * properties when the page is built and are written back to the shared Geozone only by
 * SaveGeozone; closing leaves the zone unchanged. In both cases the zone reaches the provider only
 * when the geozone page saves it.
 */
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Extensions;
using TeltaVia.Models.Geo;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.Maps
{
    public class GeozoneSetupPageViewModel : PageViewModel
    {
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly Geozone _geozone;

        public GeozoneSetupPageViewModel(IViewModelPresenter viewModelPresenter,
            Geozone geozone)
        {
            _viewModelPresenter = viewModelPresenter;
            // The geozone must be non-null, because its flags are read immediately below.
            _geozone = geozone;

            IsSms = _geozone.IsSms;
            IsActive = _geozone.IsActive;

            SaveCommand = new AsyncCommand(SaveGeozone);
            CloseCommand = new AsyncCommand(Close);
        }

        bool _isSms;
        public bool IsSms
        {
            get => _isSms;
            set
            {
                _isSms = value;
                OnPropertyChanged(nameof(IsSms));
            }
        }

        bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public AsyncCommand SaveCommand { get; set; }

        async Task SaveGeozone(CancellationToken ct)
        {
            // Setup takes the active flag first and the SMS flag second.
            _geozone.Setup(IsActive, IsSms);
            await _viewModelPresenter.CloseViewModelAsync(this, true);
        }

        public AsyncCommand CloseCommand { get; set; }

        async Task Close(CancellationToken ct)
            => await _viewModelPresenter.CloseViewModelAsync(this, true);
    }
}
