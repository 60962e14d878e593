/*
 * Tracks which of four driving-score time ranges (week, month, year, period) is selected on a
 * history page. Each click handler and OnAppearing set all four flags together so that exactly one
 * is true. Every flag setter raises PropertyChanged, so anything bound to the page sees the new
 * selection. The view model's type comes from the base class, and the page exposes it again under
 * its own name.
 */
using Microcharts.Forms;
using System;
using TeltaVia.Models.DrivingScore;
using TeltaVia.Services;
using TeltaVia.Services.Commands;
using TeltaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.DrivingScore
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DrivingScoreHistoryPage : BaseContentPage<ViewModels.DrivingScore.DrivingScoreHistoryPageViewModel>
    {
        /// <summary>
        /// These are the backing fields for the four selection flags, and all four stay false until
        /// OnAppearing runs.
        /// </summary>
        bool _drivingScoreWeekToggleButton;
        bool _drivingScoreMonthToggleButton;
        bool _drivingScoreYearToggleButton;
        bool _drivingScorePeriodToggleButton;
        public DrivingScoreHistoryPage ()
		{
			// Builds the page's controls from its compiled XAML, which happens before OnAppearing
			// first sets the flags.
			InitializeComponent ();
        }

        /// <summary>
        /// Runs each time the page is shown, so a range chosen earlier is reset to week when the
        /// user returns.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            DrivingScoreWeekToggleButton = true;
            DrivingScoreMonthToggleButton = false;
            DrivingScoreYearToggleButton = false;
            DrivingScorePeriodToggleButton = false;
        }

        /// <summary>
        /// Gives bindings a named path to the ViewModel that the base class holds.
        /// </summary>
        public ViewModels.DrivingScore.DrivingScoreHistoryPageViewModel DrivingScoreHistoryPageViewModel => ViewModel;

        /// <summary>
        /// Sets all four flags rather than only the new one, which keeps one flag true; for
        /// example, after Month, a Week click makes Week true and Month false.
        /// </summary>
        void OnWeekPeriodButtonClicked(object sender, EventArgs e)
        {
            DrivingScoreWeekToggleButton = true;
            DrivingScoreMonthToggleButton = false;
            DrivingScoreYearToggleButton = false;
            DrivingScorePeriodToggleButton = false;
        }
        
        void OnMonthPeriodButtonClicked(object sender, EventArgs e)
        {
            DrivingScoreWeekToggleButton = false;
            DrivingScoreMonthToggleButton = true;
            DrivingScoreYearToggleButton = false;
            DrivingScorePeriodToggleButton = false;
        }
        void OnYearPeriodButtonClicked(object sender, EventArgs e)
        {
            DrivingScoreWeekToggleButton = false;
            DrivingScoreMonthToggleButton = false;
            DrivingScoreYearToggleButton = true;
            DrivingScorePeriodToggleButton = false;
        }
        void OnPeriodButtonClicked(object sender, EventArgs e)
        {
            DrivingScoreWeekToggleButton = false;
            DrivingScoreMonthToggleButton = false;
            DrivingScoreYearToggleButton = false;
            DrivingScorePeriodToggleButton = true;
        }

        /// <summary>
        /// Raises PropertyChanged even when the value is unchanged, so repeating the same click
        /// still notifies listeners.
        /// </summary>
        public bool DrivingScoreWeekToggleButton
        {
            get => _drivingScoreWeekToggleButton;
            set
            {
                _drivingScoreWeekToggleButton = value;
                OnPropertyChanged(nameof(DrivingScoreWeekToggleButton));
            }
        }
        public bool DrivingScoreMonthToggleButton
        {
            get => _drivingScoreMonthToggleButton;
            set
            {
                _drivingScoreMonthToggleButton = value;
                OnPropertyChanged(nameof(DrivingScoreMonthToggleButton));
            }
        }
        public bool DrivingScoreYearToggleButton
        {
            get => _drivingScoreYearToggleButton;
            set
            {
                _drivingScoreYearToggleButton = value;
                OnPropertyChanged(nameof(DrivingScoreYearToggleButton));
            }
        }

        public bool DrivingScorePeriodToggleButton
        {
            get => _drivingScorePeriodToggleButton;
            set
            {
                _drivingScorePeriodToggleButton = value;
                OnPropertyChanged(nameof(DrivingScorePeriodToggleButton));
            }
        }
    }
}
