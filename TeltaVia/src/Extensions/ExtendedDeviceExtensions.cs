using System.Linq;
using TeltaVia.Helpers;
using TeltaVia.Models.Device;

namespace TeltaVia.Extensions
{
    public static class ExtendedDeviceExtensions
    {
        /// <summary>
        /// True when the device has a phone number the user may see; false for a null device.
        /// </summary>
        public static bool CheckIsNotHiddenPhoneNumber(this ExtendedDevice device)
        {
            return device?.PhoneNumbers?.Any(IsVisible) == true;
        }

        /// <summary>
        /// The device's visible phone number in API form, preferring the one the user owns; null
        /// when there is none.
        /// </summary>
        public static string GetDevicePhone(this ExtendedDevice device, string userId)
        {
            var phones = device?.PhoneNumbers?.Where(IsVisible).ToList();
            var phone = phones?.FirstOrDefault(p => p.UserId == userId) ?? phones?.FirstOrDefault();
            return PhoneNumberHelper.ToApiPhoneNumber(phone?.Number);
        }

        static bool IsVisible(Phone phone)
        {
            return phone != null && !phone.IsHidden && !string.IsNullOrWhiteSpace(phone.Number);
        }
    }
}
