// Stands in for Xamarin.Forms.Platform.Android.PlatformEffect: an effect on an Android view and its container.
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }
}
