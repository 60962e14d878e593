// Stands in for Android.OS.Build (Mono.Android): the phone runs Android 13 (API 33).
namespace Android.OS
{
    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}
