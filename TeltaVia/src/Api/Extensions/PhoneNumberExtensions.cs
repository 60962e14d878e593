using TeltaVia.Helpers;

namespace TeltaVia.Api.Extensions
{
    /// <summary>
    /// Phone numbers as the API takes them and as an SMS needs them, as extensions of PhoneNumberHelper's rules.
    /// </summary>
    public static class PhoneNumberExtensions
    {
        public static string ToApiPhoneNumber(this string phoneNumber) => PhoneNumberHelper.ToApiPhoneNumber(phoneNumber);

        public static string ToSmsPhoneNumber(this string phoneNumber) => PhoneNumberHelper.ToSmsPhoneNumber(phoneNumber);
    }
}
