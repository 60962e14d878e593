/*
 * Drives the events list for one day: it loads events through a caching provider, maps them with
 * the current user's hour offset into a source array, and shows a filtered, newest-first copy in
 * Events. Loading happens on resume while ShouldRefresh is set. That flag starts true and is set
 * again by device selection and by regained connectivity while the page is active; picking a date
 * also reloads. Opening an item collapses the others and loads its additional info, after which it
 * can open a map page for that event. A tooltip may be routed after a resume that refreshed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using TeltaVia.Exceptions;
using TeltaVia.Messages;
using TeltaVia.Models.Events;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device;
using TeltaVia.Services.Events.EventProvider;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.Tooltip;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using TeltaVia.Views;
using Xamarin.Forms;
using ConnectivityChangedEventArgs = Xamarin.Essentials.ConnectivityChangedEventArgs;

namespace TeltaVia.ViewModels.Events
{
    public class EventsPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Starts true so the first ResumeAsync loads data; ResumeAsync clears it after its
        /// refresh.
        /// </summary>
        public bool ShouldRefresh { get; set; } = true;

        /// <summary>
        /// Unfiltered, already mapped events for the selected day; set to null after an offline
        /// load, which Filter turns into an empty list.
        /// </summary>
        private EventViewModel[] _sourceEvents = new EventViewModel[] { };

        private readonly ICachingEventProvider _eventProvider;

        private readonly IDatePickerDialog _datePickerDialog;

        private readonly IToastPresenter _toastPresenter;

        private readonly ICurrentUser _currentUser;

        private readonly IViewModelPresenter _viewModelPresenter;

        private readonly ITooltipControlService _tooltipControlService;

        private readonly IRouter _router;



        public EventsPageViewModel(
            ICurrentUser currentUser,
            ICachingEventProvider eventProvider,
            IDatePickerDialog datePickerDialog,
            IMessagingCenter messagingCenter,
            IToastPresenter toastNotificator,
            IViewModelPresenter viewModelPresenter,
            ITooltipControlService tooltipControlService,
            IRouter router
            )
        {
            _toastPresenter = toastNotificator;
            _currentUser = currentUser;
            _eventProvider = eventProvider;
            _datePickerDialog = datePickerDialog;
            _viewModelPresenter = viewModelPresenter;
            _tooltipControlService = tooltipControlService;
            _router = router;

            // Only marks the list stale; the reload waits for the next ResumeAsync.
            messagingCenter.Subscribe<IActiveDevice, DeviceSelectedMessage>(
                this,
                nameof(DeviceSelectedMessage),
                OnDeviceSelected);

            FilterByTypeCommand = new Command<EventType>(FilterByType);
            RefreshCommand = new AsyncCommand(RefreshAsync, CanRefresh);
            SelectEventCommand = new AsyncCommand<EventViewModel>(SelectEvent);
            PickDateCommand = new AsyncCommand(PickDateAsync, CanPickDate);
            ShowEventOnMapCommand = new AsyncCommand<EventViewModel>(ShowEventOnMapAsync);

            // Initial visible types; System and Status are left out, so their filter flags start
            // false and such events stay hidden until toggled on.
            EventTypes = new List<EventType>
            {
                EventType.Alarm,
                EventType.Action,
                EventType.Contacts,
            };
            // RefreshAsync also falls back to today when this is null.
            OccurredAt = DateTime.Today;

            HasActionFilter = EventTypes.Contains(EventType.Action);
            HasSystemFilter = EventTypes.Contains(EventType.System);
            HasStatusFilter = EventTypes.Contains(EventType.Status);
            HasContactsFilter = EventTypes.Contains(EventType.Contacts);
        }



        public override async Task ResumeAsync()
        {
            IsActive = true;

            // ShouldRefresh is cleared only after RefreshAsync returns, and the tooltip check runs
            // only on a resume that refreshed.
            if (ShouldRefresh)
            {
                await RefreshAsync(CancellationToken.None);
                ShouldRefresh = false;
                await DoTooltipControl(CancellationToken.None);
            }

            await base.ResumeAsync();
        }
        


        private void OnDeviceSelected(IActiveDevice activeDevice, DeviceSelectedMessage message)
        {
            ShouldRefresh = true;
        }

        /// <summary>
        /// True between ResumeAsync and PauseAsync; connectivity changes trigger a reload only
        /// while it is true.
        /// </summary>
        public bool IsActive { get; set; }

        public override async void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            base.OnConnectivityChanged(sender, e);

            // Waits two seconds before checking HasInternetConnection, then forces a reload
            // through ResumeAsync.
            await Task.Delay(2000);

            if (HasInternetConnection && IsActive)
            {
                ShouldRefresh = true;
                await ResumeAsync();
            }
        }

        public override async Task PauseAsync()
        {
            IsActive = false;
            await base.PauseAsync();
        }

        

        /// <summary>
        /// Rebuilds Events as a new collection, keeping only types listed in EventTypes, ordered by
        /// offset time, newest first; e.g. with Alarm and Action allowed, a Status event is
        /// dropped.
        /// </summary>
        private void Filter()
        {
            if (_sourceEvents == null)
            {
                Events = new ObservableCollection<EventViewModel>();
            }
            else
            {
                Events = new ObservableCollection<EventViewModel>(
                    _sourceEvents
                        .Where(e => EventTypes.Contains(e.Type))
                        .OrderByDescending(e => e.OccurredAtWithOffset));
            }
        }

        bool _hasActionFilter;
        public bool HasActionFilter
        {
            get => _hasActionFilter;
            set
            {
                _hasActionFilter = value;
                OnPropertyChanged(nameof(HasActionFilter));
            }
        }

        bool _hasSystemFilter;
        public bool HasSystemFilter
        {
            get => _hasSystemFilter;
            set
            {
                _hasSystemFilter = value;
                OnPropertyChanged(nameof(HasSystemFilter));
            }
        }

        bool _hasStatusFilter;
        public bool HasStatusFilter
        {
            get => _hasStatusFilter;
            set
            {
                _hasStatusFilter = value;
                OnPropertyChanged(nameof(HasStatusFilter));
            }
        }

        bool _hasContactsFilter;
        public bool HasContactsFilter
        {
            get => _hasContactsFilter;
            set
            {
                _hasContactsFilter = value;
                OnPropertyChanged(nameof(HasContactsFilter));
            }
        }

        ObservableCollection<EventViewModel> _events = new ObservableCollection<EventViewModel>();
        public ObservableCollection<EventViewModel> Events
        {
            get => _events;
            set
            {
                _events = value;
                OnPropertyChanged(nameof(Events));
            }
        }

        List<EventType> _eventTypes;
        public List<EventType> EventTypes
        {
            get => _eventTypes;
            set
            {
                _eventTypes = value;
                OnPropertyChanged(nameof(EventTypes));
            }
        }

        DateTime? _occurredAt;
        public DateTime? OccurredAt
        {
            get => _occurredAt;
            set
            {
                _occurredAt = value;
                OnPropertyChanged(nameof(OccurredAt));
            }
        }

        bool _isLoading;
        public bool IsLoading
                {
                    get => _isLoading;
                    set
                    {
                        _isLoading = value;
                        OnPropertyChanged(nameof(IsLoading));
                    }
                }

        public Command<EventType> FilterByTypeCommand { get; set; }

        /// <summary>
        /// Toggles the type in EventTypes in place, so the list raises no change notification
        /// itself; the four Has flags are re-announced and Filter re-applies the list to the loaded
        /// events without fetching.
        /// </summary>
        private void FilterByType(EventType eventType)
        {
            if (EventTypes.Contains(eventType))
            {
                EventTypes.Remove(eventType);
            }
            else
            {
                EventTypes.Add(eventType);
            }

            OnPropertyChanged(nameof(HasSystemFilter));
            OnPropertyChanged(nameof(HasActionFilter));
            OnPropertyChanged(nameof(HasContactsFilter));
            OnPropertyChanged(nameof(HasStatusFilter));

            Filter();
        }

        public AsyncCommand RefreshCommand { get; set; }

        bool _isRefreshing;

        /// <summary>
        /// Loads the selected day, or today when none is chosen; when online, the provider's entry
        /// for that day is invalidated first so the data is fetched again.
        /// </summary>
        private async Task RefreshAsync(CancellationToken ct)
        {
            try
            {
                IsLoading = true;
                _isRefreshing = true;

                var occurredAt = OccurredAt ?? DateTime.Today;

                if (HasInternetConnection)
                {
                    _eventProvider.InvalidateAsync(occurredAt);
                }

                var events = await _eventProvider.GetEventsAsync(occurredAt, ct);

                _sourceEvents = events
                    .Select(e => e.ToViewModel(_currentUser.HoursOffset)).ToArray();
                
                Filter();
            }
            catch (NoInternetConnectionException)
            {
                // Offline: the list is emptied and no toast is shown.
                _sourceEvents = null;
                Filter();
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
            catch (Exception exception)
            {
                // Any other failure keeps the previous events and shows the message as a toast.
                _log.Error(exception.Message);
                _toastPresenter.ShowToast(exception.Message);
            }
            finally
            {
                // Runs on every path, clearing both flags that CanPickDate and CanRefresh read.
                IsLoading = false;
                _isRefreshing = false;
            }
        }

        /// <summary>
        /// Reports false while a refresh is running.
        /// </summary>
        private bool CanRefresh() => !_isRefreshing;



        public AsyncCommand<EventViewModel> SelectEventCommand { get; set; }

        public async Task SelectEvent(EventViewModel eventViewModel, CancellationToken ct)
        {
            // Snapshot of the current items; each later step rebuilds Events from it so the bound
            // view receives a new collection.
            var events = Events.ToList();

            try
            {
                _log.Trace($"{nameof(SelectEvent)}: Started.");

                // Taps while offline are ignored without feedback.
                if (!HasInternetConnection)
                {
                    return;
                }

                // Close event.

                if (eventViewModel.IsExpanded)
                {
                    // Tapping an open item only collapses it.
                    eventViewModel.IsExpanded = false;
                    Events = new ObservableCollection<EventViewModel>(events);
                    return;
                }

                // Close other events.

                foreach (var otherEvent in events)
                {
                    // Collapsed items lose their additional info, so reopening one loads it again.
                    otherEvent.AdditionalInfo = null;
                    otherEvent.IsExpanded = false;
                }

                // Open event.

                eventViewModel.IsExpanded = true;
                Events = new ObservableCollection<EventViewModel>(events);
                // Set after the collection is replaced, so the expanded item shows its loading
                // state while the provider call runs.
                eventViewModel.IsLoading = true;

                // The returned event supplies the coordinates, which decide IsShowEventOnMap, and
                // the additional info text.
                var @event = await _eventProvider.GetAdditionalInfoAsync(eventViewModel.FromViewModel(), ct);

                eventViewModel.IsLoading = false;
                eventViewModel.Latitude = @event.Latitude;
                eventViewModel.Longitude = @event.Longitude;
                eventViewModel.AdditionalInfo = @event.AdditionalInfo;
                // The map command is attached only once coordinates are known.
                eventViewModel.ShowEventOnMapCommand = ShowEventOnMapCommand;

                Events = new ObservableCollection<EventViewModel>(events);

                _log.Debug($"{nameof(SelectEvent)}: Finished.");
            }
            catch (Exception exception)
            {
                // On failure the item is collapsed and its loading flag cleared before the message
                // is logged and shown.
                eventViewModel.IsExpanded = false;
                eventViewModel.IsLoading = false;
                Events = new ObservableCollection<EventViewModel>(events);

                _log.Error($"{nameof(SelectEvent)}: Failed, {exception.Message}.", exception);
                _toastPresenter.ShowToast(exception.Message);
            }
        }

        public AsyncCommand PickDateCommand { get; set; }

        private async Task PickDateAsync(CancellationToken ct)
        {
            // The dialog starts at the current date; a null result means nothing was picked and
            // nothing changes.
            var occurredAt = await _datePickerDialog.SelectDateAsync(OccurredAt);

            if (occurredAt != null)
            {
                OccurredAt = occurredAt;
                await RefreshAsync(ct);
            }
        }

        /// <summary>
        /// Date picking is refused while IsLoading is true.
        /// </summary>
        private bool CanPickDate() => !IsLoading;

        public AsyncCommand<EventViewModel> ShowEventOnMapCommand { get; set; }

        private async Task ShowEventOnMapAsync(EventViewModel @event, CancellationToken ct)
        {
            // Passes the item as the first parameter, which EventMapViewModel reads to set its
            // title.
            await _viewModelPresenter.OpenViewModelAsync(typeof(EventMapViewModel), ct, @event);
        }

        
        
        /// <summary>
        /// Skips when the service says the tooltip is not needed, otherwise waits one second,
        /// routes to it, and records it as shown only when the route returns true.
        /// </summary>
        private async Task DoTooltipControl(CancellationToken ct)
        {
            
            if (!_tooltipControlService.NeedToShowTooltip(typeof(EventsPageViewModel)))
            {
                return;
            }
            
            // ConfigureAwait(false) lets the route call and the recording continue off the
            // original synchronization context.
            await Task.Delay(1000, ct).ConfigureAwait(false);
            
            if (await _router.RouteAsync<bool>(Routes.TooltipEventsPage(), ct).ConfigureAwait(false))
            {
                _tooltipControlService.TooltipHasShown(typeof(EventsPageViewModel));
            }
        }
    }
}
