// Stands in for Xamarin.Essentials.AppActions (Android build): the shortcuts set are recorded (StandIn.Requests).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class AppActions
    {
        public static Task SetAsync(IEnumerable<AppAction> actions)
        {
            StandIn.Record("AppActions.SetAsync", actions.ToList(), false);
            return Task.CompletedTask;
        }
    }
}
