// Stands in for Google.Android.Material.BottomNavigation.LabelVisibilityMode (Xamarin.Google.Android.Material).
namespace Google.Android.Material.BottomNavigation
{
    /// <summary>
    /// The stub has two modes only; the library also defines selected (0) and unlabeled (2).
    /// </summary>
    public enum LabelVisibilityMode
    {
        LabelVisibilityAuto = -1,
        LabelVisibilityLabeled = 1
    }
}
