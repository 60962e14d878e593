/*
 * Closes the app by finishing the current activity plus every activity beneath it with the same
 * affinity.
 */
using Plugin.CurrentActivity;
using TeltaVia.Services.Lifecycle;

namespace TeltaVia.Droid.Services
{
    public class CloseApp : ICloseApp
    {
        private readonly ICurrentActivity _currentActivity;

        public CloseApp(ICurrentActivity currentActivity)
        {
            _currentActivity = currentActivity;
        }

        public void Execute()
        {
            _currentActivity.Activity.FinishAffinity();
        }
    }
}
