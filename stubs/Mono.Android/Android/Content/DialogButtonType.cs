// Stands in for Android.Content.DialogButtonType (Mono.Android): the ids of a dialog's buttons.
namespace Android.Content
{
    public enum DialogButtonType
    {
        Negative = -2,
        Positive = -1
    }
}
