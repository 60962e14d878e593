/*
 * Registers and removes this device's push notification token through two API methods. Both
 * requests carry an app id that is created once and kept in Xamarin.Essentials Preferences, so a
 * removal names the same id that the post sent from the same install.
 */
using System.Threading;
using System.Threading.Tasks;
using Plugin.FirebasePushNotification;
using TeltaVia.Api.Methods;
using Xamarin.Essentials;
using System;

namespace TeltaVia.Services.UserInteraction
{
    public class NotificationService : INotificationService
    {
        private readonly PostNotificationTokenMethod _postNotificationTokenMethod;
        private readonly RemoveNotificationTokenMethod _removeNotificationTokenMethod;

        /// <summary>
        /// nameof makes the Preferences key the literal text "TeltaViaAppId".
        /// </summary>
        private const string TeltaViaAppId = nameof(TeltaViaAppId);

        public NotificationService(PostNotificationTokenMethod postNotificationTokenMethod,
            RemoveNotificationTokenMethod removeNotificationTokenMethod)
        {
            _postNotificationTokenMethod = postNotificationTokenMethod;
            _removeNotificationTokenMethod = removeNotificationTokenMethod;
        }

        /// <summary>
        /// A token supplied by the caller is used first, and otherwise the Firebase plugin's
        /// current token is sent. ClientType is the platform name, for example "Android" or "iOS".
        /// </summary>
        public async Task PostNotificationToken(CancellationToken ct, string token = null)
        {
            await _postNotificationTokenMethod.ExecuteAsync(new PostNotificationTokenMethod.Request
            {
                Token = token ?? CrossFirebasePushNotification.Current.Token,
                AppId = GetAppId(),
                ClientType = DeviceInfo.Platform.ToString()
            }, ct);
        }

        /// <summary>
        /// A stored id that is blank or whitespace counts as missing and is replaced with a new
        /// GUID. That GUID is saved before returning, so later calls reuse it.
        /// </summary>
        private string GetAppId()
        {
            var appId = Preferences.Get(TeltaViaAppId, string.Empty);
            if (!string.IsNullOrWhiteSpace(appId))
            {
                return appId;
            }

            appId = Guid.NewGuid().ToString();
            Preferences.Set(TeltaViaAppId, appId);
            return appId;
        }

        public async Task UnregisterPushNotification(CancellationToken ct)
        {
            await _removeNotificationTokenMethod.ExecuteAsync(new RemoveNotificationTokenMethod.Request
            {
                AppId = GetAppId()
            }, ct);
        }
    }
}
