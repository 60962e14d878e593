/*
 * Android-only Xamarin.Forms effect that finds a BottomNavigationView inside the attached
 * container and makes it always show item labels; ExportEffect under group "TeltaVia" makes it
 * resolvable as "TeltaVia.NoShiftEffect".
 */
using Android.Views;
using Google.Android.Material.BottomNavigation;
using Xamarin.Forms.Platform.Android;
using static Android.Views.ViewGroup;

[assembly: Xamarin.Forms.ResolutionGroupName("TeltaVia")]
[assembly: Xamarin.Forms.ExportEffect(typeof(TeltaVia.Droid.Effects.NoShiftEffect), "NoShiftEffect")]

namespace TeltaVia.Droid.Effects
{
    public class NoShiftEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            var bottomView = Container.GetChildAt(0);

            // Expects the first child to be a ViewGroup whose child at index 1 is the bottom bar;
            // any other layout quietly leaves the effect inactive.
            if (!(bottomView is ViewGroup bottom))
                return;

            var menu = bottom.GetChildAt(1);

            if (!(menu is BottomNavigationView menuBottom))
                return;

            // OnDetached does not reset this mode.
            menuBottom.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityLabeled;
        }

        protected override void OnDetached()
        {
        }
    }
}
