/*
 * Edits one SettingsTimer, received as the first navigation parameter, and hands it back to the
 * opener through ResultSource. InitializeAsync copies the timer's time, period and day of week
 * into bindable lists and one-item selections. OK and Delete write the edits back into that same
 * object with PrepareResult and set it as the result, while Cancel marks the result canceled. Each
 * of the three then closes the page. The day-of-week picker is shown only for one-time and weekly
 * periods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Extensions;
using TeltaVia.Models.Settings;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms;
using DayOfWeek = TeltaVia.Models.Settings.DayOfWeek;

namespace TeltaVia.ViewModels.Settings
{
    public class SettingsTimerViewModel : BasePageViewModel, IResultPageViewModel<SettingsTimer>
    {
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IUserInteraction _userInteraction;
        private string _timerTitle;
        private TimeSpan _time;
        private List<SettingsTimerPeriod> _settingsTimerPeriodList;
        private List<SettingsTimerPeriod> _selectedSettingsTimerPeriod;
        private List<DayOfWeek> _settingsTimerDayOfWeekList;
        private List<DayOfWeek> _selectedSettingsTimerDayOfWeek;
        private bool _isDayOfWeekVisible = false;

        public SettingsTimerViewModel(
            IViewModelPresenter viewModelPresenter,
            IUserInteraction userInteraction)
        {
            _viewModelPresenter = viewModelPresenter;
            _userInteraction = userInteraction;
        }

        public SettingsTimer SettingsTimer { get; set; }

        public override async Task InitializeAsync(CancellationToken ct, params object[] parameters)
        {
            await base.InitializeAsync(ct, parameters);

            // If the first argument is missing or not a SettingsTimer, the page stays unfilled and
            // every list and selection stays null.
            SettingsTimer = parameters.Any() ? parameters.GetValue(0) as SettingsTimer : null;
            if (SettingsTimer == null) return;

            TimerTitle = SettingsTimer.Type == SettingsTimerType.Temperature ? "Таймер подогревателя" : "Таймер автозапуска";
            Title = TimerTitle;

            // Only hours and minutes are kept; for example, Hours 7 and Minutes 30 give 07:30:00.
            Time = new TimeSpan(SettingsTimer.Hours, SettingsTimer.Minutes, 0);
            IsDayOfWeekVisible = SettingsTimer.Period == SettingsTimerPeriodType.OneTime || SettingsTimer.Period == SettingsTimerPeriodType.EveryWeek;

            SettingsTimerPeriodList = SettingsTimer.GetAllSettingsTimerPeriodList();
            // For the Pandora provider the one-time period is removed from the choices. If the
            // timer's own period is one-time, no period ends up selected below. If Find returns
            // null, Remove just returns false.
            if (App.IsProviderPandora)
            {
                SettingsTimerPeriod oneTimePeriod = SettingsTimerPeriodList.Find(
                    (period) =>
                    {
                        return period.Type == SettingsTimerPeriodType.OneTime;
                    });
                SettingsTimerPeriodList.Remove(oneTimePeriod);
            }
            // Selections are one-item lists. A period or day with no matching entry leaves its
            // list empty.
            SelectedSettingsTimerPeriod = new List<SettingsTimerPeriod>();
            SettingsTimerPeriod settingsTimerPeriod = SettingsTimerPeriodList.FirstOrDefault((period) => period.Type == SettingsTimer.Period);
            if (settingsTimerPeriod != null) SelectedSettingsTimerPeriod.Add(settingsTimerPeriod);

            SettingsTimerDayOfWeekList = SettingsTimer.GetAllDayOfWeekList();
            SelectedSettingsTimerDayOfWeek = new List<DayOfWeek>();
            DayOfWeek selectedDayOfWeek = SettingsTimerDayOfWeekList.FirstOrDefault((dayOfWeek) => dayOfWeek.Number == SettingsTimer.DayOfWeek);
            if (selectedDayOfWeek != null) SelectedSettingsTimerDayOfWeek.Add(selectedDayOfWeek);
        }

        public String TimerTitle
        {
            get => _timerTitle;
            set
            {
                _timerTitle = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan Time
        {
            get => _time;
            set
            {
                _time = value;
                OnPropertyChanged();
            }
        }

        public List<SettingsTimerPeriod> SettingsTimerPeriodList
        {
            get => _settingsTimerPeriodList;
            set
            {
                _settingsTimerPeriodList = value;
                OnPropertyChanged();
            }
        }

        public List<SettingsTimerPeriod> SelectedSettingsTimerPeriod
        {
            get => _selectedSettingsTimerPeriod;
            set
            {
                _selectedSettingsTimerPeriod = value;
                OnPropertyChanged();
            }
        }

        public List<DayOfWeek> SettingsTimerDayOfWeekList
        {
            get => _settingsTimerDayOfWeekList;
            set
            {
                _settingsTimerDayOfWeekList = value;
                OnPropertyChanged();
            }
        }

        public List<DayOfWeek> SelectedSettingsTimerDayOfWeek
        {
            get => _selectedSettingsTimerDayOfWeek;
            set
            {
                _selectedSettingsTimerDayOfWeek = value;
                OnPropertyChanged();
            }
        }

        public bool IsDayOfWeekVisible
        {
            get => _isDayOfWeekVisible;
            set
            {
                _isDayOfWeekVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each read of these command properties builds a new command object. Selected recomputes
        /// the day-picker visibility from the first selected period and hides the picker when
        /// nothing is selected.
        /// </summary>
        public Command SelectedCommand => new Command(Selected);

        private void Selected()
        {
            SettingsTimerPeriod settingsTimerPeriod = SelectedSettingsTimerPeriod.FirstOrDefault();
            IsDayOfWeekVisible = settingsTimerPeriod != null && (settingsTimerPeriod.Type == SettingsTimerPeriodType.OneTime || settingsTimerPeriod.Type == SettingsTimerPeriodType.EveryWeek);
        }

        public AsyncResultSource<SettingsTimer> ResultSource { get; } = new AsyncResultSource<SettingsTimer>();

        public AsyncCommand CancelCommand => new AsyncCommand(CancelAsync);

        private async Task CancelAsync(CancellationToken ct)
        {
            // The result is completed before the page closes, so a caller awaiting ResultSource is
            // released even if closing throws.
            ResultSource.SetCanceled();

            await _viewModelPresenter.CloseViewModelAsync(this, true);
        }

        public AsyncCommand OkCommand => new AsyncCommand(OkAsync);

        private async Task OkAsync(CancellationToken ct)
        {
            ResultSource.SetResult(PrepareResult());

            await _viewModelPresenter.CloseViewModelAsync(this, true);
        }

        public AsyncCommand DeleteCommand => new AsyncCommand(DeleteAsync, CanDelete);

        /// <summary>
        /// Delete is unavailable for a timer that still carries MarkForCreation.
        /// </summary>
        private bool CanDelete()
        {
            return !SettingsTimer.MarkForCreation;
        }

        /// <summary>
        /// On confirmation the timer is returned with MarkForDeletion set, through the same result
        /// channel as OK. Declining leaves the page open and the result unset.
        /// </summary>
        private async Task DeleteAsync(CancellationToken ct)
        {
            if (await _userInteraction.ShowConfirmationAsync(
                string.Format(Strings.DeleteConfirmationTemplate, Strings.Timer.ToLower()),
                Strings.ConfirmationTitle,
                Strings.OkText,
                Strings.CancelText))
            {
                ResultSource.SetResult(PrepareResult(true));

                await _viewModelPresenter.CloseViewModelAsync(this, true);
            }
        }

        /// <summary>
        /// Changes and returns the very SettingsTimer that was passed in, so the caller's object
        /// already holds the edits. Any day part of Time is dropped. With no day selected,
        /// DayOfWeek gets its type's default, and with no period selected, Period becomes null.
        /// </summary>
        private SettingsTimer PrepareResult(bool markForDeletion = false)
        {
            SettingsTimer.Hours = Time.Hours;
            SettingsTimer.Minutes = Time.Minutes;
            SettingsTimer.DayOfWeek = SelectedSettingsTimerDayOfWeek?.FirstOrDefault()?.Number ?? default;
            SettingsTimer.Period = SelectedSettingsTimerPeriod?.FirstOrDefault()?.Type;
            SettingsTimer.MarkForDeletion = markForDeletion;

            return SettingsTimer;
        }
    }
}
