// Stands in for Xamarin.Essentials.DeviceInfo (Android build): the stand-in phone, an Android 13 emulator image.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Model => "sdk_gphone64_x86_64";

        public static Version Version => new Version(13, 0);

        public static DevicePlatform Platform => DevicePlatform.Android;

        /// <summary>A phone: the screen's shorter side is under 600 dp.</summary>
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }
}
