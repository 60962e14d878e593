// Stands in for Android.Text.Method.ITransformationMethod (Mono.Android): how a text view shows its text.
namespace Android.Text.Method
{
    public interface ITransformationMethod
    {
    }
}
