/*
 * Hosts the map screen. When initialised, it opens the device position view model and then the
 * track list view model, and it keeps the date the user picks. A picked date is stored in
 * CurrentDate and passed on through the CurrentDateSelected callback to whoever assigned it.
 */
using Autofac.Core;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.GoogleMaps;
using TeltaVia.Extensions;
using TeltaVia.Models.Geo;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using TeltaVia.Views;

namespace TeltaVia.ViewModels.Maps
{
    public class MapPageViewModel : BasePageViewModel
    {
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IToastPresenter _toastPresenter;
        private readonly IDatePickerDialog _datePickerDialog;

        public DateTime? CurrentDate { get; set; } = DateTime.Now;

        public MapPageViewModel(
            IViewModelPresenter viewModelPresenter,
            IToastPresenter toastPresenter,
            IDatePickerDialog datePickerDialog)
        {
            _viewModelPresenter = viewModelPresenter;
            _toastPresenter = toastPresenter;
            _datePickerDialog = datePickerDialog;
        }

        public override async Task InitializeAsync(CancellationToken ct)
        {
            try
            {
                // The two view models open one after the other, and WhenAll over a single task
                // just awaits it. If the first open fails, the second is never opened, and the
                // error is shown as a toast.
                await _viewModelPresenter.OpenViewModelAsync<DevicePositionMapViewModel>(ct);
                await Task.WhenAll(
                    _viewModelPresenter.OpenViewModelAsync<TrackListMapViewModel>(ct));
            }
            catch (Exception e)
            {
                _toastPresenter.ShowToast(e.Message);
            }
        }

        /// <summary>
        /// Each read of this property builds a new command object.
        /// </summary>
        public AsyncCommand PickDateCommand => new AsyncCommand(PickDateAsync);

        private async Task PickDateAsync(CancellationToken ct)
        {
            var selectedDate = await _datePickerDialog.SelectDateAsync(CurrentDate, null);
            // A null result, such as a dismissed dialog, leaves CurrentDate unchanged and does not
            // invoke the callback.
            if (selectedDate.HasValue)
            {
                CurrentDate = selectedDate;
                // The callback is invoked without a null check, so it has to be assigned before a
                // date is picked.
                CurrentDateSelected(CurrentDate ?? DateTime.Now);
            }
        }

        public Action<DateTime> CurrentDateSelected { get; set; }
    }
}
