// Stands in for Xamarin.Essentials.Permissions (Android build): a permission is denied until a request is answered
// with StandIn.Answer("Permissions.RequestAsync", PermissionStatus.Granted); the answer is kept, as the phone does.
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        private static readonly ConcurrentDictionary<string, PermissionStatus> Statuses = new ConcurrentDictionary<string, PermissionStatus>();

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().CheckStatusAsync();
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();
        }

        public class BasePlatformPermission : BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(Statuses.TryGetValue(GetType().Name, out var status) ? status : PermissionStatus.Denied);
            }

            public override Task<PermissionStatus> RequestAsync()
            {
                StandIn.Record("Permissions.RequestAsync", GetType().Name);
                // Each request in this stub takes the next queued answer and, with none queued,
                // stores Denied even over an earlier Granted; Xamarin.Essentials on Android
                // returns Granted at once, without asking, when the permission is already held.
                var status = StandIn.NextAnswer("Permissions.RequestAsync", PermissionStatus.Denied);
                Statuses[GetType().Name] = status;
                return Task.FromResult(status);
            }
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
        }
    }
}
