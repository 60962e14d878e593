// Stands in for Xamarin.Essentials.HapticFeedbackType (values as in the package).
namespace Xamarin.Essentials
{
    public enum HapticFeedbackType
    {
        Click = 0,
        LongPress = 1
    }
}
