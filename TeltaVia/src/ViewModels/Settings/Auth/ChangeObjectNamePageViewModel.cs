using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.ViewModels.Common;
using TeltaVia.Extensions;
using TeltaVia.Resources;
using TeltaVia.Services.UserInteraction;

namespace TeltaVia.ViewModels.Settings.Auth
{
    /// <summary>
    /// Lets the user edit an object name. OK returns the text as typed (an empty name is refused with
    /// a toast), and Cancel returns no result.
    /// </summary>
    public class ChangeObjectNamePageViewModel : BaseViewModel, IResultPageViewModel<string>
    {
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IToastPresenter _toastPresenter;

        public AsyncResultSource<string> ResultSource { get; } = new AsyncResultSource<string>();

        public ChangeObjectNamePageViewModel(IViewModelPresenter viewModelPresenter, IToastPresenter toastPresenter,
            string objectName)
        {
            _viewModelPresenter = viewModelPresenter;
            _toastPresenter = toastPresenter;
            ObjectName = objectName;

            OkCommand = new AsyncCommand(OkAsync);
            CancelCommand = new AsyncCommand(CancelAsync);
        }

        private string _objectName;

        public string ObjectName
        {
            get { return _objectName; }
            set
            {
                _objectName = value;
                OnPropertyChanged(nameof(ObjectName));
            }
        }

        #region Commands

        public AsyncCommand OkCommand { get; set; }
        private async Task OkAsync(CancellationToken ct)
        {
            // An empty name would reach the server and then no longer match the rename route.
            if (string.IsNullOrWhiteSpace(ObjectName))
            {
                _toastPresenter.ShowToast(Strings.EnterObservableObjectText);
                return;
            }

            // The result is set before the page is closed, so an awaiting caller gets the value as
            // soon as it resumes.
            ResultSource.SetResult(ObjectName);
            await _viewModelPresenter.CloseViewModelAsync(this);
        }

        public AsyncCommand CancelCommand { get; set; }
        private async Task CancelAsync(CancellationToken ct)
        {
            ResultSource.SetCanceled();
            await _viewModelPresenter.CloseViewModelAsync(this);
        }
        #endregion
    }
}
