/*
 * Converts phone numbers between the display form, the digits-only API form and the plus-prefixed
 * SMS form.
 */
using System;
using System.Text.RegularExpressions;

namespace TeltaVia.Helpers
{
    public static class PhoneNumberHelper
    {
        private static readonly Regex DigitsOnly = new Regex(@"[^\d]");

        public static string ToApiPhoneNumber(string phoneNumber)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                return null;
            }

            // A leading 8 becomes 7 before the non-digits are stripped, so "8 (912) 345-67-89"
            // gives "79123456789". A leading space or plus prevents this swap.
            if (phoneNumber[0] == '8')
            {
                phoneNumber = "7" + phoneNumber.Substring(1);
            }

            return DigitsOnly.Replace(phoneNumber, "");
        }

        public static string ToSmsPhoneNumber(string phoneNumber)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                return null;
            }

            return "+" + ToApiPhoneNumber(phoneNumber);
        }

        public static string FromApiPhoneNumber(string apiPhoneNumber)
        {
            if (string.IsNullOrEmpty(apiPhoneNumber))
            {
                return null;
            }

            // Only adds a missing plus; the rest of the string is returned unchanged.
            return !apiPhoneNumber.StartsWith("+", StringComparison.Ordinal)
                ? "+" + apiPhoneNumber
                : apiPhoneNumber;
        }
    }
}
