// Stands in for Plugin.CurrentActivity's implementation: the current activity is the one it was given.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public class CurrentActivityImplementation : ICurrentActivity
    {
        public Activity Activity { get; set; }

        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
        }
    }
}
