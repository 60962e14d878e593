// Stands in for Plugin.CurrentActivity.ICurrentActivity (Plugin.CurrentActivity).
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }
}
