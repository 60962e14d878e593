// Stands in for Android.Views.MeasureSpecMode (Mono.Android): the mode bits of a measure spec.
namespace Android.Views
{
    public enum MeasureSpecMode
    {
        Exactly = 1073741824
    }
}
