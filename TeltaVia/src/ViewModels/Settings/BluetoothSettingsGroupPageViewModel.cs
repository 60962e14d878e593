/*
 * Exposes the Bluetooth LE on/off switch directly from the BLE provider, along with a session-log
 * string copied from the App's static log. The log is copied on initialization and again on
 * resume, so the page shows the current log each time it appears; other code can also call the
 * public UpdateData to copy it again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Helpers;
using TeltaVia.Services.Bluetooth;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.Settings
{
    public class BluetoothSettingsGroupPageViewModel : BasePageViewModel
    {
        private readonly IStarlineBleProvider _starlineBleProvider;

        public BluetoothSettingsGroupPageViewModel(IStarlineBleProvider starlineBleProvider)
        {
            _starlineBleProvider = starlineBleProvider;
        }

        /// <summary>
        /// There is no backing field; the provider holds the state, and this setter raises the
        /// change notification itself.
        /// </summary>
        public bool IsBleEnabled
        {
            get => _starlineBleProvider.IsBleEnabled;
            set
            {
                _starlineBleProvider.IsBleEnabled = value;
                OnPropertyChanged();
            }
        }

        private string _starlineBleSessionLog;
        public string StarlineBleSessionLog
        {
            get => _starlineBleSessionLog;
            set
            {
                _starlineBleSessionLog = value;
                OnPropertyChanged();
            }
        }

        public override async Task InitializeAsync(CancellationToken ct)
        {
            UpdateData();
            await base.InitializeAsync(ct);
        }

        public override async Task ResumeAsync()
        {
            UpdateData();
            await base.ResumeAsync();
        }

        public void UpdateData()
        {
            // Returns early when no provider was injected, which leaves the previously shown log
            // in place.
            if (_starlineBleProvider == null)
                return;

            StarlineBleSessionLog = App.StarlineBleSessionLog;
        }
    }
}
