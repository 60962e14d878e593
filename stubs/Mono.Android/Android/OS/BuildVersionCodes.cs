// Stands in for Android.OS.BuildVersionCodes (Mono.Android).
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        O = 26,
        Tiramisu = 33
    }
}
