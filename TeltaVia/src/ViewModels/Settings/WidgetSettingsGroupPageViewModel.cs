/*
 * Lets the user choose the widget's theme and background opacity, and which device parameters the
 * widget shows. Each resume reloads theme and opacity from ICurrentUser and rebuilds the parameter
 * list from cached device state. The theme and opacity setters write straight to ICurrentUser, and
 * pausing asks IApplicationWidgetService to update the widget. The parameter list keeps at most
 * ParameterStatesLimitation items checked by disabling the unchecked ones once the limit is
 * reached.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Methods;
using TeltaVia.Services.State;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.Services.Widget;
using TeltaVia.ViewModels.Common;
using TeltaVia.ViewModels.State;
using Xamarin.Forms;

namespace TeltaVia.ViewModels.Settings
{
    public class WidgetSettingsGroupPageViewModel : BasePageViewModel
    {
        private readonly IToastPresenter _toastPresenter;
        private readonly ICurrentUser _currentUser;
        private readonly IApplicationWidgetService _applicationWidgetService;
        private readonly IDeviceStateProvider _deviceStateProvider;
        private String _widgetTheme;
        private ObservableCollection<ParameterStateViewModel> _parameterStates;
        /// <summary>
        /// Maximum number of parameters that may be checked as visible in the widget.
        /// </summary>
        private const Int32 ParameterStatesLimitation = 5;

        /// <summary>
        /// These strings are the values stored in the user's WidgetTheme.
        /// </summary>
        public String WidgetThemeLight { get; set; } = "WidgetThemeLight";

        public String WidgetThemeDark { get; set; } = "WidgetThemeDark";

        public WidgetSettingsGroupPageViewModel(
            IToastPresenter toastPresenter,
            ICurrentUser currentUser,
            IApplicationWidgetService applicationWidgetService,
            IDeviceStateProvider deviceStateProvider)
        {
            _toastPresenter = toastPresenter;
            _currentUser = currentUser;
            _applicationWidgetService = applicationWidgetService;
            _deviceStateProvider = deviceStateProvider;

            SaveSettingsCommand = new Command(SaveSettingsAsync);
        }

        /// <summary>
        /// A refresh failure is shown and logged, and the base resume still runs.
        /// </summary>
        public override async Task ResumeAsync()
        {
            try
            {
                await RefreshAsync();
            }
            catch (Exception e)
            {
                _toastPresenter.ShowToast(e.Message);

                _log.Error(e.Message, e);
            }

            await base.ResumeAsync();
        }

        private async Task RefreshAsync()
        {
            // Any stored theme other than the dark name, none included, is shown as light, as the
            // widget draws it, and the setter writes that value back to the user.
            WidgetTheme = WidgetThemeDark.Equals(_currentUser.WidgetTheme) ? WidgetThemeDark : WidgetThemeLight;
            // The property reads and writes ICurrentUser directly, so assigning the user's own
            // value back only raises the change notification.
            WidgetBackgroundOpacity = _currentUser.WidgetBackgroundOpacity;

            GetDeviceStateMethod.Response deviceStateResponse = await _deviceStateProvider.GetDeviceStateResponseFromCacheAsync(CancellationToken.None);
            var parameterStates = _deviceStateProvider.GetParameterStates(deviceStateResponse.AdditionalStates);
            var parameterStateViewModels = new ObservableCollection<ParameterStateViewModel>();
            foreach (var parameterState in parameterStates)
            {
                // Each item gets a VisibleInWidgetChanged overload as its callback, chosen by the
                // delegate type that ToViewModel expects.
                parameterStateViewModels.Add(parameterState.ToViewModel(VisibleInWidgetChanged));
            }
            // The limit is applied to the new collection before it is published. The parameterless
            // overload reads ParameterStates, which at this point still holds the previous list.
            VisibleInWidgetChanged(parameterStateViewModels);

            // Copies the items into another collection, which becomes the bound list.
            ParameterStates = new ObservableCollection<ParameterStateViewModel>(parameterStateViewModels);
        }

        public override async Task PauseAsync()
        {
            // Execute runs synchronously. Saving only calls UpdateWidget, because the setters have
            // already written theme and opacity to the current user.
            SaveSettingsCommand.Execute(null);
            await base.PauseAsync();
        }

        public String WidgetTheme
        {
            get => _widgetTheme;
            set
            {
                _widgetTheme = value;
                _currentUser.WidgetTheme = value;
                OnPropertyChanged();
            }
        }

        public Int32 WidgetBackgroundOpacity
        {
            get => _currentUser.WidgetBackgroundOpacity;
            set
            {
                _currentUser.WidgetBackgroundOpacity = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<ParameterStateViewModel> ParameterStates
        {
            get => _parameterStates;
            set
            {
                _parameterStates = value;
                OnPropertyChanged();
            }
        }

        private void VisibleInWidgetChanged()
        {
            EnshureParameterStatesLimitations(ParameterStates);
        }

        private void VisibleInWidgetChanged(ObservableCollection<ParameterStateViewModel> parameterStates)
        {
            EnshureParameterStatesLimitations(parameterStates);
        }

        /// <summary>
        /// Disables every unchecked item once the checked count reaches the limit, and re-enables
        /// them otherwise. Example: with 5 of 8 checked, the other 3 are disabled; unchecking one
        /// leaves 4 checked, and all 4 unchecked items become enabled again.
        /// </summary>
        private void EnshureParameterStatesLimitations(ObservableCollection<ParameterStateViewModel> parameterStates)
        {
            DisableAndEnableParameterStates(parameterStates, CountCheckedParameterStates(parameterStates) >= ParameterStatesLimitation);
        }

        private Int32 CountCheckedParameterStates(ObservableCollection<ParameterStateViewModel> parameterStates)
        {
            // A null or empty collection counts as zero checked.
            if (parameterStates == null || parameterStates.Count == 0) return 0;

            Int32 checkedStates = parameterStates.Count(parameterState => parameterState.IsVisibleInWidget);
            return checkedStates;
        }

        private void DisableAndEnableParameterStates(ObservableCollection<ParameterStateViewModel> parameterStates, Boolean disableOption)
        {
            if (parameterStates == null || parameterStates.Count == 0) return;

            Int32 checkedStates = 0;
            foreach (ParameterStateViewModel parameterState in parameterStates)
            {
                if (parameterState.IsVisibleInWidget)
                {
                    checkedStates++;
                }
                else
                {
                    parameterState.IsDisabled = disableOption;
                }
            }

            // The second loop runs only when nothing at all is checked. It checks the first
            // ParameterStatesLimitation items in order and disables any later ones. Example: 8
            // unchecked items give items 1 to 5 checked and 6 to 8 disabled.
            if (checkedStates != 0) return;
            foreach (ParameterStateViewModel parameterState in parameterStates)
            {
                if (checkedStates == ParameterStatesLimitation)
                {
                    parameterState.IsDisabled = true;
                    continue;
                }
                parameterState.IsVisibleInWidget = true;
                checkedStates++;
            }
        }

        public Command SaveSettingsCommand { get; set; }

        private void SaveSettingsAsync()
        {
            _applicationWidgetService.UpdateWidget();
        }
    }
}
