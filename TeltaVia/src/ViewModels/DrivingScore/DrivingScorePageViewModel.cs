/*
 * Shows today's driving score and its breakdown, and links to the history and reference pages
 * through the router. RefreshAsync is the only loader. It runs on initialization and from
 * UpdateCommand, fetches the day's status from the driving-score service, and copies it into bound
 * properties, turning numbers into display text, a 0–1 progress value and colors. IsLoading is
 * true while it runs. A failure is logged and shown as a toast, and it turns every color gray
 * while the text and counts keep their last values.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device.DrivingScore;
using TeltaVia.Services.UserInteraction;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms;

namespace TeltaVia.ViewModels.DrivingScore
{
    public class DrivingScorePageViewModel:BasePageViewModel
    {
        private readonly IDrivingScoreService _drivingScoreService;
        private readonly IToastPresenter _toastPresenter;
        private readonly IRouter _router;
       
        public DrivingScorePageViewModel(
            IDrivingScoreService drivingScoreService,
            IToastPresenter toastPresenter,
            IRouter router)
        {
            _drivingScoreService = drivingScoreService;
            _toastPresenter = toastPresenter;
            _router = router;
            // Each command wraps one async method; the two navigation commands only route and do
            // not refresh.
            UpdateCommand = new AsyncCommand(UpdateAsync);
            OpenHistoryCommand = new AsyncCommand(OpenDrivingScoreHistoryAsync);
            ReferenceCommand = new AsyncCommand(GoToReference);
        }
       
        /// <summary>
        /// Data is loaded before base initialization runs.
        /// </summary>
        public override async Task InitializeAsync(CancellationToken ct)
        {
            await RefreshAsync(ct);
            await base.InitializeAsync(ct);
        }

        private async Task RefreshAsync(CancellationToken ct)
        {
            try {
                _log.Debug(nameof(RefreshAsync) + ": Started.");
                IsLoading = true;
                var status = await _drivingScoreService.GetDrivingScoreForTheDay(ct);

                // The shown date is the device's time of the refresh, not a value from the
                // service.
                DateDrivingScore = DateTime.Now;
                Score = status.Score + " %";
                // Casting 100 to float forces fractional division, so a score of 73 gives 0.73
                // where whole-number division would give 0.
                ScoreBar = status.Score / (float)100;
                
                // These bands differ from the history chart: up to 15 is red, above 15 up to 89 is
                // orange, and above 89 is green. For example, 15 is red, 16 is orange and 90 is
                // green.
                if (status.Score <= 15)
                {
                    ScoreProgressBarColor = Color.Red;
                }

                if (status.Score > 15 && status.Score <= 89)
                {
                    ScoreProgressBarColor = Color.Orange;
                }

                if (status.Score > 89)
                {
                    ScoreProgressBarColor = Color.Green;
                }
                
                Speed = status.Speed;
                // Each event icon is gray for a count below 1, meaning zero or less, and orange
                // for 1 or more.
                SpeedIconColor = (status.Speed < 1 ? Color.Gray : Color.Orange);
               
                Accelerations = status.Accelerations;
                AccelerationsIconColor = (status.Accelerations < 1 ? Color.Gray : Color.Orange);
                
                Brakes = status.Brakes;
                BrakesIconColor = (status.Brakes < 1 ? Color.Gray : Color.Orange);

                Turns = status.Turns;
                TurnsIconColor = (status.Turns < 1 ? Color.Gray : Color.Orange);

                // The custom format puts a space between groups of three digits regardless of the
                // device culture; for example, 1234567 becomes "1 234 567".
                Position = status.Position.ToString("### ### ###", CultureInfo.InvariantCulture);
                // UserCount gets the same grouping after a fixed Russian prefix.
                UserCount = "из " + status.UserCount.ToString("### ### ###", CultureInfo.InvariantCulture);

                
                _log.Debug(nameof(RefreshAsync) + ": Finished.");
            }
            catch (Exception exp) {
                // Only the colors and the date are reset here. Score, ScoreBar, the counts and
                // Position keep the values from the previous successful refresh, or stay unset if
                // none has succeeded.
                _log.Error($"{nameof(RefreshAsync)}: Failed, {exp.Message}.");
                _toastPresenter.ShowToast(exp.Message);
                DateDrivingScore = DateTime.Now;
                ScoreProgressBarColor = Color.Gray;
                SpeedIconColor = Color.Gray;
                AccelerationsIconColor = Color.Gray;
                BrakesIconColor = Color.Gray;
                TurnsIconColor = Color.Gray;
            }
            finally {
                // Runs on success and on failure alike, so the loading indicator always clears.
                IsLoading = false;
            }
        }
       
        public AsyncCommand ReferenceCommand { get; set; }
        private async Task GoToReference(CancellationToken ct)
        {
            await _router.RouteAsync("teltavia://reference", ct);
        }
        public AsyncCommand UpdateCommand { get; set; }
        /// <summary>
        /// The manual refresh path, with the same work and failure handling as the initial load.
        /// </summary>
        private async Task UpdateAsync(CancellationToken ct)
        {
             await RefreshAsync(ct);
        }
        public AsyncCommand OpenHistoryCommand { get; set; }
        private async Task OpenDrivingScoreHistoryAsync(CancellationToken ct)
        {
            await _router.RouteAsync("teltavia://drivinghistory", ct);
        }

        private bool _isLoading;
        /// <summary>
        /// True only while RefreshAsync runs: it is set before the request and cleared in its
        /// finally block.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        private float _scoreBar;
        /// <summary>
        /// A progress fraction, 0 to 1 for scores from 0 to 100.
        /// </summary>
        public float ScoreBar
        {
            get => _scoreBar;
            set
            {
                _scoreBar = value;
                OnPropertyChanged(nameof(ScoreBar));
            }
        }

        private string _score;
        public string Score
        {
            get => _score;
            set
            {
                _score = value;
                OnPropertyChanged(nameof(Score));
            }
        }

        private DateTime _dateDrivingScore;
        public DateTime DateDrivingScore
        {
            get => _dateDrivingScore;
            set
            {
                _dateDrivingScore = value;
                OnPropertyChanged(nameof(DateDrivingScore));
            }
        }
        
        /// <summary>
        /// Counts taken from the status; RefreshAsync sets their matching icon colors together with
        /// them.
        /// </summary>
        private int _speed;
        public int Speed
        {
            get => _speed;
            set
            {
                _speed = value;
                OnPropertyChanged(nameof(Speed));
            }
        }
        
        private int _accelerations;
        public int Accelerations
        {
            get => _accelerations;
            set
            {
                _accelerations = value;
                OnPropertyChanged(nameof(Accelerations));
            }
        }
        
        private int _brakes;
        public int Brakes
        {
            get => _brakes;
            set
            {
                _brakes = value;
                OnPropertyChanged(nameof(Brakes));
            }
        }
        
        private int _turns;
        public int Turns
        {
            get => _turns;
            set
            {
                _turns = value;
                OnPropertyChanged(nameof(Turns));
            }
        }

        /// <summary>
        /// Preformatted text rather than a number, so the view shows the grouped form.
        /// </summary>
        private string _position;
        public string Position
        {
            get => _position;
            set
            {
                _position = value;
                OnPropertyChanged(nameof(Position));
            }
        }

        private string _userCount;
        public string UserCount
        {
            get => _userCount;
            set
            {
                _userCount = value;
                OnPropertyChanged(nameof(UserCount));
            }
        }

        /// <summary>
        /// Set only in RefreshAsync, and gray after a failed load.
        /// </summary>
        private Color _scoreProgressBarColor;
        public Color ScoreProgressBarColor
        {
            get => _scoreProgressBarColor;
            set
            {
                _scoreProgressBarColor = value;
                OnPropertyChanged(nameof(ScoreProgressBarColor));
            }
        }

        private Color _speedIconColor;
        public Color SpeedIconColor
        {
            get => _speedIconColor;
            set
            {
                _speedIconColor = value;
                OnPropertyChanged(nameof(SpeedIconColor));
            }
        }

        private Color _accelerationsIconColor;
        public Color AccelerationsIconColor
        {
            get => _accelerationsIconColor;
            set
            {
                _accelerationsIconColor = value;
                OnPropertyChanged(nameof(AccelerationsIconColor));
            }
        }
        
        private Color _brakesIconColor;
        public Color BrakesIconColor
        {
            get => _brakesIconColor;
            set
            {
                _brakesIconColor = value;
                OnPropertyChanged(nameof(BrakesIconColor));
            }
        }
        
        private Color _turnsIconColor;
        public Color TurnsIconColor
        {
            get => _turnsIconColor;
            set
            {
                _turnsIconColor = value;
                OnPropertyChanged(nameof(TurnsIconColor));
            }
        }
    }
}
