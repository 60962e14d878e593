// Stands in for Android.Text.Method.SingleLineTransformationMethod (Mono.Android): text shown on one line.
namespace Android.Text.Method
{
    public class SingleLineTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
    }
}
