// Stands in for Android.Runtime.JniHandleOwnership (Mono.Android): the second argument of the constructor the phone
// creates the app's Application class with.
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }
}
