/*
 * Hosts a container that swaps between map content views taken from the Views dictionary: the
 * device position view appears first, and the menu handlers switch to the track list and back. The
 * page forwards its own appearing and disappearing to whichever child is active. It keeps the last
 * picked date and hands it to the track list when that view is shown or already active. Views must
 * be filled before the first appearance, since navigation looks every type up there.
 */
using System;
using System.Collections.Generic;

using TeltaVia.Views.Common;
using TeltaVia.ViewModels.Maps;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DateTime = System.DateTime;

namespace TeltaVia.Views.Maps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapView : BaseContentPage<MapPageViewModel>
    {
        /// <summary>
        /// Keyed by content view type; a type missing here cannot be navigated to and leaves the
        /// current view in place.
        /// </summary>
        private Dictionary<Type, MapContentView> _views;
        private bool _devicePositionMapToggleButton;
        private bool _trackListMapToggleButton;

        public MapView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts at the moment the page is created; the track list handler falls back to now when
        /// this is null.
        /// </summary>
        public DateTime? CurrentDate { get; set; } = DateTime.Now;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only the first appearance chooses a view; later appearances just re-notify the child
            // that stays in the container.
            if (CurrentContentView == null)
            {
                NavigateToMapContentView(typeof(DevicePositionMapView));
                DevicePositionMapToggleButton = true;
            }
            else
            {
                CurrentContentView?.OnAppearing();
            }

            // Gives the view model this page's date handler once, without replacing one that is
            // already set.
            if (MapPageViewModel != null && MapPageViewModel.CurrentDateSelected == null)
            {
                MapPageViewModel.CurrentDateSelected = CurrentDateSelected;
            }
        }

        protected override void OnDisappearing()
        {
            CurrentContentView?.OnDisappearing();

            base.OnDisappearing();
        }

        public MapPageViewModel MapPageViewModel => ViewModel;

        public Type CurrentContentViewType { get; set; }

        public MapContentView CurrentContentView { get; set; }
        public Dictionary<Type, MapContentView> Views
        {
            get => _views;
            set
            {
                _views = value;
                OnPropertyChanged();
            }
        }

        public bool DevicePositionMapToggleButton
        {
            get => _devicePositionMapToggleButton;
            set
            {
                _devicePositionMapToggleButton = value;
                OnPropertyChanged();
            }
        }

        public bool TrackListMapToggleButton
        {
            get => _trackListMapToggleButton;
            set
            {
                _trackListMapToggleButton = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Tells the old child it disappears before the swap and the new one it appears only after
        /// it sits in the container.
        /// </summary>
        private void NavigateToMapContentView(Type contentView)
        {
            if (!Views.TryGetValue(contentView, out var view))
            {
                return;
            }

            CurrentContentView?.OnDisappearing();

            CurrentContentView = view;
            CurrentContentViewType = contentView;
            MapContentViewContainer.Content = view;

            CurrentContentView?.OnAppearing();
        }

        private void DevicePositionMenuItemOnClicked(object sender, EventArgs e)
        {
            // Clicking the already active view only sets its toggle back to true and does not
            // navigate again.
            if (CurrentContentViewType == typeof(DevicePositionMapView))
            {
                DevicePositionMapToggleButton = true;
                return;
            }

            NavigateToMapContentView(typeof(DevicePositionMapView));
            TrackListMapToggleButton = false;
        }

        private void TrackListMenuItemOnClicked(object sender, EventArgs e)
        {
            if (CurrentContentViewType == typeof(TrackListMapView))
            {
                TrackListMapToggleButton = true;
                return;
            }

            // The list shows the day last picked, also when it was picked on the position view.
            ((TrackListMapView)Views[typeof(TrackListMapView)]).ViewModel.CurrentDate = CurrentDate ?? DateTime.Now;
            // The date is set before navigation, so the track list's OnAppearing already sees it.
            NavigateToMapContentView(typeof(TrackListMapView));
            // Clearing the other toggle keeps at most one of the two switched on after navigation.
            DevicePositionMapToggleButton = false;
        }

        private void CurrentDateSelected(DateTime selectedDateTime)
        {
            CurrentDate = selectedDateTime;
            // The date is always stored (the track list takes it when shown); an active track list
            // is updated and reloaded at once through a disappear and appear cycle.
            if (CurrentContentViewType != typeof(TrackListMapView))
            {
                return;
            }

            // Returns without reloading if the active instance is not actually a TrackListMapView.
            if (!(CurrentContentView is TrackListMapView trackListMapView))
            {
                return;
            }

            trackListMapView.ViewModel.CurrentDate = selectedDateTime;

            CurrentContentView?.OnDisappearing();
            CurrentContentView?.OnAppearing();
        }
    }
}
