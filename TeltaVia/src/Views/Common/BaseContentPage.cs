/*
 * Generic Xamarin.Forms page base that binds to a view model of type T, installs a custom title
 * view and forwards the page lifecycle to that view model. On appearing it applies PageTitle,
 * waits briefly, resumes the view model, then applies the view model's InternalTitle on the main
 * thread. On disappearing it pauses the view model. Both lifecycle handlers run fire-and-forget,
 * and their exceptions are logged as fatal instead of reaching the caller.
 */
using System;
using System.Threading.Tasks;
using TeltaVia.Helpers;
using TeltaVia.Helpers.MvvmHelper;
using TeltaVia.Services.Logging;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms;

namespace TeltaVia.Views.Common
{
    public class BaseContentPage<T> : ContentPage, IBaseContentPage<T> where T : class, IBasePageViewModel
    {
        protected readonly ILog _log;

        /// <summary>
        /// Null when BindingContext is unset or is not a T, so each lifecycle step checks for null
        /// before using it.
        /// </summary>
        public virtual T ViewModel => BindingContext as T;

        public virtual string PageTitle { get; set; }

        public virtual bool IsHomePage { get; set; }

        public BaseContentPage()
        {
           _log = App.Current._log;

            var titleView = new TitleView();
            NavigationPage.SetTitleView(this, titleView);
            // A null back-button title is passed for this page.
            NavigationPage.SetBackButtonTitle(this, null);
        }

        public void SetBindingContext(T bindingContext)
        {
            BindingContext = bindingContext;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Utils.SafeFireAndForget(OnAppearingAsync(), OnAppearingException, false);
        }

        private void OnAppearingException(Exception e)
        {
            _log.Fatal(this, e);
        }

        protected async Task OnAppearingAsync()
        {
            _log.Debug(this);

            SetTitle(PageTitle);

            if (ViewModel is null)
            {
                return;
            }

            // ConfigureAwait(false) lets the continuation leave the UI thread, which is why the
            // later title update is marshalled back with BeginInvokeOnMainThread.
            await Task.Delay(50).ConfigureAwait(false);
            await ViewModel.ResumeAsync().ConfigureAwait(false);

            // ViewModel is read again with ?. inside the callback because BindingContext may have
            // changed or been cleared during the awaits.
            Device.BeginInvokeOnMainThread(() => SetTitle(ViewModel?.InternalTitle));
        }

        private void SetTitle(string title)
        {
            // Blank titles are ignored, so a null InternalTitle keeps whatever PageTitle already
            // set.
            if (string.IsNullOrWhiteSpace(title))
            {
                return;
            }

            // A home page writes its title to the app's HomePage view model instead of its own.
            if (IsHomePage)
            {
                if (App.Current?.HomePage?.ViewModel != null)
                {
                    App.Current.HomePage.ViewModel.Title = title;
                }
            }
            else
            {
                if (ViewModel is null)
                {
                    return;
                }

                ViewModel.Title = title;
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Utils.SafeFireAndForget(OnDisappearingAsync(), OnException, false);
        }

        private void OnException(Exception e)
        {
            _log.Fatal(this, e);
        }

        protected async Task OnDisappearingAsync()
        {
            _log.Debug(this);

            if (ViewModel is null)
            {
                return;
            }

            await ViewModel.PauseAsync().ConfigureAwait(false);
        }
    }
}
