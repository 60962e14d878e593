using System;
using Xamarin.Essentials;

namespace TeltaVia.Essentials
{
    /// <summary>
    /// Device facts that Xamarin.Essentials does not give directly.
    /// </summary>
    public static class DeviceInfoExt
    {
        private static readonly Lazy<bool> IsDeviceIPhoneXLikeLazy = new Lazy<bool>(GetIsDeviceIPhoneXLike);

        /// <summary>
        /// True on an iPhone with the tall notched screen (iPhone X and later): they sign in by face
        /// and need extra space at the screen edges. Always false on Android.
        /// </summary>
        public static bool IsDeviceIPhoneXLike => IsDeviceIPhoneXLikeLazy.Value;

        private static bool GetIsDeviceIPhoneXLike()
        {
            if (DeviceInfo.Platform != DevicePlatform.iOS || DeviceInfo.Idiom != DeviceIdiom.Phone)
            {
                return false;
            }

            // Those screens are 19.5:9; every earlier iPhone is 16:9 or wider.
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var shortSide = Math.Min(displayInfo.Width, displayInfo.Height);
            var longSide = Math.Max(displayInfo.Width, displayInfo.Height);
            return shortSide > 0 && longSide / shortSide > 2.0;
        }
    }
}
