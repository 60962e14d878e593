using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Services.Commands;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using Xamarin.Essentials;

namespace TeltaVia.ViewModels
{
    public class AboutPageViewModel : BasePageViewModel
    {
        private readonly IToastPresenter _toastPresenter;
        private readonly ICurrentUser _currentUser;

        /// <summary>
        /// Read from VersionTracking on every get, combining both the version and the build number.
        /// </summary>
        public string AppVersion => $"Версия: {VersionTracking.CurrentVersion}  Сборка: {VersionTracking.CurrentBuild}";

        public string CopyrightAndSupport => AppSettings.CopyrightAndSupport;

        /// <summary>
        /// Returns an empty string rather than null when the user has no cache-clear time, so a
        /// bound label shows nothing.
        /// </summary>
        public string ClearCacheDateTime
        {
            get
            {
                if (!string.IsNullOrEmpty(_currentUser.ClearCacheDateTime))
                {
                    return $"Кэш: {_currentUser.ClearCacheDateTime}";
                }

                return "";
            }
        }
        /// <summary>
        /// Set only inside LaunchAppAsync. GotoService, GotoForum and SendViaEmailAsync neither set
        /// nor check it themselves.
        /// </summary>
        bool _launchProcessing;

        public AboutPageViewModel(
            IToastPresenter toastPresenter,
            ICurrentUser currentUser)
        {
            _toastPresenter = toastPresenter;
            _currentUser = currentUser;

            // Each command pairs its action with a can-execute method that returns false while
            // _launchProcessing is set.
            GotoVkCommand = new AsyncCommand(GotoVk, CanGotoVk);
            GotoFacebookCommand = new AsyncCommand(GotoFacebook, CanGotoFacebook);
            GotoInstagramCommand = new AsyncCommand(GotoInstagram, CanGotoInstagram);
            GotoYoutubeCommand = new AsyncCommand(GotoYoutube, CanGotoYoutube);
            GotoServiceCommand = new AsyncCommand(GotoService, CanGotoService);
            GotoForumCommand = new AsyncCommand(GotoForum, CanGotoForum);
            SendViaEmailCommand = new AsyncCommand(SendViaEmailAsync, CanSendViaEmail);
        }

        /// <summary>
        /// Opens appUri when the platform reports a handler for it, otherwise opens webUri in the
        /// external browser. A call made while another launch is running returns at once and does
        /// nothing. Exceptions are logged and shown as a toast rather than rethrown. The finally
        /// block clears the flag on every path, so a failed launch does not block later ones.
        /// </summary>
        private async Task LaunchAppAsync(string appUri, string webUri)
        {
            if (_launchProcessing)
            {
                return;
            }

            try
            {
                _launchProcessing = true;

                if (await Launcher.CanOpenAsync(appUri))
                {
                    await Launcher.OpenAsync(appUri);
                }
                else
                {
                    await Browser.OpenAsync(webUri, BrowserLaunchMode.External);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                _toastPresenter.ShowToast(ex.Message);
            }
            finally
            {
                _launchProcessing = false;
            }
        }

        #region social networks VK

        public AsyncCommand GotoVkCommand { get; }

        bool CanGotoVk()
        {
            return !_launchProcessing;
        }

        /// <summary>
        /// Each social-network command passes an app-scheme URI and its web equivalent. The
        /// cancellation token is not passed on, so the launch cannot be cancelled through it.
        /// </summary>
        async Task GotoVk(CancellationToken ct)
        {
            await LaunchAppAsync("vk://vk.com/vendor_page", "https://vk.com/vendor_page");
        }

        #endregion

        #region social networks FB

        public AsyncCommand GotoFacebookCommand { get; }

        bool CanGotoFacebook()
        {
            return !_launchProcessing;
        }

        async Task GotoFacebook(CancellationToken ct)
        {
            await LaunchAppAsync("fb://page/100000000000000", "https://www.facebook.com/100000000000000/");
        }

        #endregion

        #region social networks Instagram

        public AsyncCommand GotoInstagramCommand { get; }

        bool CanGotoInstagram()
        {
            return !_launchProcessing;
        }

        async Task GotoInstagram(CancellationToken ct)
        {
            await LaunchAppAsync("instagram://user?username=vendorpage", "https://www.instagram.com/vendorpage/");
        }

        #endregion

        #region social networks Yotube

        public AsyncCommand GotoYoutubeCommand { get; }

        bool CanGotoYoutube()
        {
            return !_launchProcessing;
        }

        async Task GotoYoutube(CancellationToken ct)
        {
            await LaunchAppAsync("vnd.youtube://user/vendorchannel", "https://www.youtube.com/user/vendorchannel");
        }

        #endregion

        public AsyncCommand GotoServiceCommand { get; }

        bool CanGotoService()
        {
            return !_launchProcessing;
        }

        /// <summary>
        /// Opens the browser directly instead of through LaunchAppAsync. It therefore skips the
        /// in-progress flag, and an exception here reaches the command rather than the toast.
        /// </summary>
        async Task GotoService(CancellationToken ct)
        {
            await Browser.OpenAsync("https://www.vendor.example", BrowserLaunchMode.External);
        }

        public AsyncCommand GotoForumCommand { get; }

        bool CanGotoForum()
        {
            return !_launchProcessing;
        }

        async Task GotoForum(CancellationToken ct)
        {
            await Browser.OpenAsync("https://forum.vendor.example/topic57524.html", BrowserLaunchMode.External);
        }

        #region Send via email

        public AsyncCommand SendViaEmailCommand { get; }

        bool CanSendViaEmail()
        {
            return !_launchProcessing;
        }

        /// <summary>
        /// Builds a message to the support address with the username in the subject. The inner try
        /// writes the session log to SessionLogs.txt in the cache directory, attaches it and puts
        /// the push-notification token in the body. If any of those steps throws, the body is
        /// replaced with the log text; an attachment already added stays. Errors from composing,
        /// including a device without email support, are swallowed by the outer catches.
        /// </summary>
        async Task SendViaEmailAsync(CancellationToken ct)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = $"Vendor session log [{_currentUser.Username}]",
                    To = new List<string> { "support@vendor.example" }
                };

                try
                {
                    var fileName = $"SessionLogs.txt";
                    var file = System.IO.Path.Combine(FileSystem.CacheDirectory, fileName);

                    // WriteAllTextAsync overwrites the same file on each call, and ct can cancel
                    // the write.
                    await System.IO.File.WriteAllTextAsync(file, _log.GetSessionLogs(), ct);

                    message.Attachments.Add(new EmailAttachment(file));

                    message.Body = Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Token;
                }
                catch (Exception ex)
                {
                    _log.Error(ex);

                    message.Body = _log.GetSessionLogs();
                }

                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
            }
            catch (Exception)
            {
                // Some other exception occurred
            }
        }
        #endregion
    }
}
