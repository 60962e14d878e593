/*
 * Collects a code from the user on a modal page and hands it back to whoever opened the page
 * through ResultSource. The OK command validates the entered code through the code service,
 * optionally saves it, then completes ResultSource with the code and closes the page. The Cancel
 * command completes ResultSource as canceled and closes the page. The constructor's flags decide
 * whether a valid code is saved and which of two titles is shown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Extensions;
using TeltaVia.Resources;
using TeltaVia.Services.CCode;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms;

namespace TeltaVia.ViewModels
{
    public class CCodePageViewModel : PageViewModel, IResultPageViewModel<string>
    {
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly ICcodeService _сcodeService;
        private readonly IUserInteraction _userInteraction;
        /// <summary>
        /// Set once from the constructor; when true, a valid code is saved through the service
        /// before the result is returned to the caller.
        /// </summary>
        private readonly bool _isNeedSaveStorage;
        private string _cCode;
        private string _title;

        public AsyncResultSource<string> ResultSource { get; } = new AsyncResultSource<string>();


        public CCodePageViewModel(IViewModelPresenter viewModelPresenter,
            ICcodeService сcodeService, IUserInteraction userInteraction,
            bool isNeedSaveStorage, bool isOld)
        {
            _viewModelPresenter = viewModelPresenter;
            _сcodeService = сcodeService;
            _userInteraction = userInteraction;
            _isNeedSaveStorage = isNeedSaveStorage;
            // The isOld flag only selects the title text; it has no other effect on validation or
            // saving.
            Title = isOld ? Strings.OldCCodeText : Strings.NewCCodeText;
            OkCommand = new AsyncCommand(OkAsync);
            CancelCommand = new AsyncCommand(CancelAsync);
        }

        public string CCode
        {
            get { return _cCode; }
            set
            {
                _cCode = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged();
            }
        }

        public AsyncCommand OkCommand { get; }
        private async Task OkAsync(CancellationToken ct)
        {
            // An invalid code only shows an alert: the page stays open and ResultSource is left
            // incomplete, so the user can correct the code and press OK again.
            if (!_сcodeService.ValidateCcode(CCode))
            {
                await _userInteraction.ShowAlertAsync(Strings.InvalidCCodeText,
                    Strings.ErrorTitle, "OK");
            }
            else
            {
                if (_isNeedSaveStorage)
                {
                    await _сcodeService.SaveCcodeAsync(CCode);
                }
                // The result is set before the page is closed, so the caller awaiting ResultSource
                // is completed with the entered code.
                ResultSource.SetResult(CCode);
                await _viewModelPresenter.CloseViewModelAsync(this, true);
            }
        }

        public AsyncCommand CancelCommand { get; }
        private async Task CancelAsync(CancellationToken ct)
        {
            // Cancelling never validates or saves; the caller sees a canceled result instead of a
            // code.
            ResultSource.SetCanceled();
            await _viewModelPresenter.CloseViewModelAsync(this, true);
        }
    }
}
