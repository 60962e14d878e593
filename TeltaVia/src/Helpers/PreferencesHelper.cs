/*
 * Stores and reads typed values in Xamarin.Essentials Preferences under keys of the form
 * prefix.propertyName. The prefix is either passed in or taken from an object's runtime type name,
 * and the property name defaults to the calling member through CallerMemberName. Calling both
 * methods from a property's getter and setter therefore pairs them on the same key. Only double,
 * float, bool, string, DateTime, int and long are handled: reading any other type throws, while
 * writing one stores nothing.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace TeltaVia.Helpers
{
    public static class PreferencesHelper
    {
        public static void SetProperty<T>(
            object obj, T value, [CallerMemberName] string propertyName = null, string fileName = null)
        {
            // GetType() gives the runtime type, so a subclass instance writes under a different
            // key than a base-class instance. The object overload of GetProperty builds its prefix
            // the same way, so reads and writes from the same type match.
            SetProperty(obj.GetType().ToString(), value, propertyName, fileName);
        }

        public static void SetProperty<T>(
            string prefix, T value, [CallerMemberName] string propertyName = null, string fileName = null)
        {
            var key = GetKey(prefix, propertyName);
            // Boxing lets the matching branch unbox to the concrete type, which succeeds because
            // typeof(T) was checked first. A nullable type such as int? matches no branch.
            object objValue = value;

            if (typeof(T) == typeof(double))
            {
                Preferences.Set(key, (double)objValue, fileName);
            }

            if (typeof(T) == typeof(float))
            {
                Preferences.Set(key, (float)objValue, fileName);
            }

            if (typeof(T) == typeof(bool))
            {
                Preferences.Set(key, (bool)objValue, fileName);
            }

            if (typeof(T) == typeof(string))
            {
                Preferences.Set(key, (string)objValue, fileName);
            }

            if (typeof(T) == typeof(DateTime))
            {
                Preferences.Set(key, (DateTime)objValue, fileName);
            }

            if (typeof(T) == typeof(int))
            {
                Preferences.Set(key, (int)objValue, fileName);
            }

            if (typeof(T) == typeof(long))
            {
                Preferences.Set(key, (long)objValue, fileName);
            }
        }

        public static T GetProperty<T>(
            object obj, T defaultValue = default, [CallerMemberName] string propertyName = null, string fileName = null)
        {
            return GetProperty(obj.GetType().ToString(), defaultValue, propertyName, fileName);
        }

        public static T GetProperty<T>(
            string prefix, T defaultValue = default, [CallerMemberName] string propertyName = null, string fileName = null)
        {
            var key = GetKey(prefix, propertyName);
            object objValue = defaultValue;

            if (typeof(T) == typeof(double))
            {
                return (T)(object)Preferences.Get(key, (double)objValue, fileName);
            }

            if (typeof(T) == typeof(float))
            {
                return (T)(object)Preferences.Get(key, (float)objValue, fileName);
            }

            if (typeof(T) == typeof(bool))
            {
                return (T)(object)Preferences.Get(key, (bool)objValue, fileName);
            }

            if (typeof(T) == typeof(string))
            {
                return (T)(object)Preferences.Get(key, (string)objValue, fileName);
            }

            if (typeof(T) == typeof(DateTime))
            {
                return (T)(object)Preferences.Get(key, (DateTime)objValue, fileName);
            }

            if (typeof(T) == typeof(int))
            {
                return (T)(object)Preferences.Get(key, (int)objValue, fileName);
            }

            if (typeof(T) == typeof(long))
            {
                return (T)(object)Preferences.Get(key, (long)objValue, fileName);
            }

            // Reached for any type outside the seven handled, including nullable ones such as
            // int?.
            throw new InvalidOperationException("Invalid object type for property " + key + ".");
        }

        /// <summary>
        /// Prefix "Settings" and property "Theme" give the key "Settings.Theme"; a null property
        /// name yields "Settings.".
        /// </summary>
        internal static string GetKey(string prefix, [CallerMemberName] string propertyName = null)
            => prefix + "." + propertyName;
    }
}
