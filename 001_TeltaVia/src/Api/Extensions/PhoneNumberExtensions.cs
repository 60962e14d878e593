using System.Text.RegularExpressions;

namespace TeltaVia.Api.Extensions
{
    /// <summary>
    /// Phone numbers as the API takes them (digits only, a leading 8 read as 7) and as an SMS
    /// needs them ("+" and those digits).
    /// </summary>
    public static class PhoneNumberExtensions
    {
        private static readonly Regex NonDigits = new Regex(@"[^\d]");

        public static string ToApiPhoneNumber(this string phoneNumber)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                return null;
            }

            if (phoneNumber[0] == '8')
            {
                phoneNumber = "7" + phoneNumber.Substring(1);
            }

            return NonDigits.Replace(phoneNumber, "");
        }

        public static string ToSmsPhoneNumber(this string phoneNumber)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                return null;
            }

            return "+" + phoneNumber.ToApiPhoneNumber();
        }
    }
}
