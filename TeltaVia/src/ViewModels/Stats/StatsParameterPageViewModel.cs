/*
 * Shows the readings of one device parameter for a single day chosen by the user. InitializeAsync
 * takes a ParameterState as its first parameter and copies its description and unit. RefreshAsync
 * then asks IStatsService for that parameter's readings in server time, shifts them to the user's
 * local time, sorts them and sends a ready message through the messaging center. PickDateCommand
 * selects another day and reloads. Setting CurrentStatsParameterItem fills CurrentValue and
 * CurrentTime from the chosen reading.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using TeltaVia.Models.DeviceStates;
using TeltaVia.Models.Stats;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device;
using TeltaVia.Services.Stats;
using TeltaVia.Services.UserInteraction;
using TeltaVia.Services.User;
using TeltaVia.Views;

namespace TeltaVia.ViewModels.Stats
{
    /// <inheritdoc cref="StatsParameterPage" />
    /// <summary>
    /// StatsParameterPageViewModel.
    /// Реализует <see cref="T:Braredex.View.Pages.StatsParameterPage" />
    /// </summary>
    public class StatsParameterPageViewModel : BasePageViewModel
    {
        private readonly IStatsService _statsService;
        private readonly IToastPresenter _toastPresenter;
        private readonly IMessagingCenter _messagingCenter;
        private readonly IDatePickerDialog _datePickerDialog;
        private readonly ICurrentUser _currentUser;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public StatsParameterPageViewModel(IStatsService statsService, IToastPresenter toastPresenter,
            IMessagingCenter messagingCenter, IDatePickerDialog datePickerDialog, ICurrentUser currentUser)
        {
            _statsService = statsService;
            _toastPresenter = toastPresenter;
            _messagingCenter = messagingCenter;
            _datePickerDialog = datePickerDialog;
            _currentUser = currentUser;

            PickDateCommand = new AsyncCommand(PickDateAsync, CanPickDate);
            // The default day is yesterday at midnight, since DateTime.Today has no time part.
            OccurredAt = DateTime.Today.AddDays(-1);
        }

        /// <summary>
        /// Вызывается для инициализации новой страницы со входными параметрами.
        /// </summary>
        /// <param name="ct">Токен отмены.</param>
        /// <param name="parameters">Список входных параметров.</param>
        /// <returns>Задача инициализации страницы.</returns>
        public override async Task InitializeAsync(CancellationToken ct, params object[] parameters)
        {
            await base.InitializeAsync(ct, parameters);
            // Without a ParameterState the page only shows a toast and no load runs, so
            // StatsParameterItems stays null and HasData stays false.
            var parameterState = parameters.Any() ? parameters[0] as ParameterState : null;
            if (parameterState == null)
            {
                _toastPresenter.ShowToast("Ошибка при передаче данных для построения графиков по параметру устройства");
                return;
            }

            ParameterState = parameterState;
            InternalTitle = ParameterState.Description;
            ParameterUnit = ParameterState.Unit;

            await RefreshAsync(ct);
        }

        private async Task RefreshAsync(CancellationToken ct)
        {
            try
            {
                // HasData is cleared for the whole load and recomputed in finally, which runs on
                // every path, including the silent return when there is no connection.
                HasData = false;
                IsLoading = true;
                var from = new DateTime(OccurredAt.Year, OccurredAt.Month, OccurredAt.Day);
                // The user's day is asked in server time, back by the user's hour offset; with
                // offset 3, a pick of 5 March asks from 21:00 on 4 March to 20:59:59 on 5 March.
                from = from.AddHours(-_currentUser.HoursOffset);
                // The window is one day minus one second long, so two consecutive days never share
                // the midnight instant.
                var to = from.AddDays(1).AddSeconds(-1);
                StatsParameterItem[] statsParameterItems = await _statsService.GetParameters(ct, ParameterState.MagicSystemsType, from, to);
                // Copying into a List allows the in-place ForEach and Sort below. The Time shift
                // is written onto the returned items themselves.
                StatsParameterItems = new List<StatsParameterItem>(statsParameterItems);
                // Converts server times back to the user's day: with an offset of 3, a reading at
                // 22:30 on 4 March becomes 01:30 on 5 March.
                StatsParameterItems.ForEach(sp => sp.Time = sp.Time.AddHours(_currentUser.HoursOffset));
                // Readings from the requested window land on the picked day once shifted, so
                // ordering by time of day matches time order. In the example above, the 01:30
                // reading sorts before one at 10:00.
                StatsParameterItems.Sort(StatsParametersSortComparison);
                
                // Listeners subscribe to this message name with this view model's type as the
                // sender.
                _messagingCenter.Send(this, "StatsParametersReadyMessage");
            }
            catch (TeltaVia.Exceptions.NoInternetConnectionException)
            {
                return;
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                _toastPresenter.ShowToast(ex.Message);
            }
            finally
            {
                IsLoading = false;
                // HasData reflects whichever list is held at this point. After a failed fetch,
                // that is the list from the previous successful load.
                HasData = StatsParameterItems != null && StatsParameterItems.Count > 0;
            }
        }

        /// <summary>
        /// Orders by hour, then minute, then second, ignoring the date and any fraction of a
        /// second. Two readings equal to the second compare as equal, and List.Sort does not keep
        /// their original order.
        /// </summary>
        private static int StatsParametersSortComparison(StatsParameterItem x, StatsParameterItem y)
        {
            if (x.Time.Hour == y.Time.Hour)
            {
                if (x.Time.Minute == y.Time.Minute)
                {
                    return x.Time.Second.CompareTo(y.Time.Second);
                }
                return x.Time.Minute.CompareTo(y.Time.Minute);
            }
            return x.Time.Hour.CompareTo(y.Time.Hour);
        }

        /// <summary>
        /// Возвращает и задает состояние параметра. <see cref="ParameterState" />.
        /// </summary>
        public ParameterState ParameterState
        {
            get { return _parameterState; }
            set
            {
                _parameterState = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Возвращает и задает запущена ли операция загрузки.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Возвращает и задает есть ли данные.
        /// </summary>
        public bool HasData
        {
            get { return _hasData; }
            set
            {
                _hasData = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Возвращает и задает еденицу измерения.
        /// </summary>
        public string ParameterUnit
        {
            get { return _parameterUnit; }
            set
            {
                _parameterUnit = value;
                OnPropertyChanged();
            }
        }
        
        private bool _isLoading;

        /// <summary>
        /// Список элементов параметров статистики.
        /// </summary>
        public List<StatsParameterItem> StatsParameterItems
        {
            get => _statsParameterItems; 
            set { _statsParameterItems = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Текущий элемент параметра статистики.
        /// </summary>
        public StatsParameterItem CurrentStatsParameterItem
        {
            get => _currentStatsParameterItem;
            // Value is shown with at most three decimals, followed directly by the unit. For
            // example, 12.3456 with unit V gives "12.346V", and 5.0 gives "5V".
            set { _currentStatsParameterItem = value; CurrentValue = _currentStatsParameterItem.Value.ToString("0.###") + ParameterUnit; CurrentTime = _currentStatsParameterItem.Time; OnPropertyChanged();}
        }

        /// <summary>
        /// Текущее значение.
        /// </summary>
        public string CurrentValue
        {
            get => _currentValue;
            set { _currentValue = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Текущее время.
        /// </summary>
        public DateTime CurrentTime
        {
            get => _currentTime;
            set { _currentTime = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Дата регистрации состояния.
        /// </summary>
        public DateTime OccurredAt
        {
            get { return _occurredAt; }
            set { _occurredAt = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Команда выбора даты
        /// </summary>
        public AsyncCommand PickDateCommand { get; set; }

        private bool CanPickDate()
        {
            return !IsLoading;
        }

        private async Task PickDateAsync(CancellationToken ct)
        {
            // The dialog opens on the current day. A null result means nothing was chosen, and the
            // previous data stays.
            var selectedDate = await _datePickerDialog.SelectDateAsync(OccurredAt);
            if (selectedDate != null)
            {
                OccurredAt = selectedDate.Value;
                await RefreshAsync(ct);
            }
        }
        
        private ParameterState _parameterState;
        private bool _hasData;
        private string _parameterUnit;
        private List<StatsParameterItem> _statsParameterItems;
        private StatsParameterItem _currentStatsParameterItem;
        private string _currentValue;
        private DateTime _currentTime;
        private DateTime _occurredAt;
    }
    
    public class StatsParametersReadyMessage
    {}
}
