// Stands in for Android.Text.Method.PasswordTransformationMethod (Mono.Android): text shown masked.
namespace Android.Text.Method
{
    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
    }
}
