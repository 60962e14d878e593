/*
 * Posts a push-notification token, where the optional token defaults to null, and unregisters push
 * notifications.
 */
using System.Threading;
using System.Threading.Tasks;

namespace TeltaVia.Services.UserInteraction
{
    public interface INotificationService
    {
        Task PostNotificationToken(CancellationToken ct, string token = null);
        Task UnregisterPushNotification(CancellationToken ct);
    }
}
