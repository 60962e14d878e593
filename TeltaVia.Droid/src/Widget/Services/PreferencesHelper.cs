/*
 * Stores and reads typed app settings through Xamarin.Essentials Preferences under keys of the
 * form "host.property", where the property part defaults to the calling member's name. The setter
 * and getter dispatch on the generic type to the matching Preferences overload for double, float,
 * bool, string, DateTime, int and long. The permanent variants send the same calls to one fixed
 * shared preferences name, instead of the default store chosen by a null file name.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace TeltaVia.Droid.Widget.Services
{
    public static class PreferencesHelper
    {
        const string PermanentLocalSettingsFileName = "PermanentLocalSettingsFileName";

        /// <summary>
        /// For any other T no branch matches, so nothing is written and no error is raised. Boxing
        /// into val lets each branch unbox to the concrete type, because T cannot be cast straight
        /// to double or int.
        /// </summary>
        public static void SetAppProperty<T>(string settingHostType, T value, [CallerMemberName] string propertyName = null, string fileName = null)
        {
            string key = GetKey(settingHostType, propertyName);
            object val = value;

            if (typeof(T) == typeof(double))
            {
                Preferences.Set(key, (double)val, fileName);
            }

            if (typeof(T) == typeof(float))
            {
                Preferences.Set(key, (float)val, fileName);
            }

            if (typeof(T) == typeof(bool))
            {
                Preferences.Set(key, (bool)val, fileName);
            }

            if (typeof(T) == typeof(string))
            {
                Preferences.Set(key, (string)val, fileName);
            }

            if (typeof(T) == typeof(DateTime))
            {
                Preferences.Set(key, (DateTime)val, fileName);
            }

            if (typeof(T) == typeof(int))
            {
                Preferences.Set(key, (int)val, fileName);
            }

            if (typeof(T) == typeof(long))
            {
                Preferences.Set(key, (long)val, fileName);
            }
        }

        /// <summary>
        /// The (T)(object) round trip turns the concrete result back into T. Unlike the setter, an
        /// unsupported T throws InvalidOperationException here instead of being ignored.
        /// </summary>
        public static T GetAppProperty<T>(string settingHostType, T defaultValue = default, [CallerMemberName] string propertyName = null, string fileName = null)
        {
            string key = GetKey(settingHostType, propertyName);
            object def = defaultValue;

            if (typeof(T) == typeof(double))
            {
                return (T)(object)Preferences.Get(key, (double)def, fileName);
            }

            if (typeof(T) == typeof(float))
            {
                return (T)(object)Preferences.Get(key, (float)def, fileName);
            }

            if (typeof(T) == typeof(bool))
            {
                return (T)(object)Preferences.Get(key, (bool)def, fileName);
            }

            if (typeof(T) == typeof(string))
            {
                return (T)(object)Preferences.Get(key, (string)def, fileName);
            }

            if (typeof(T) == typeof(DateTime))
            {
                return (T)(object)Preferences.Get(key, (DateTime)def, fileName);
            }

            if (typeof(T) == typeof(int))
            {
                return (T)(object)Preferences.Get(key, (int)def, fileName);
            }

            if (typeof(T) == typeof(long))
            {
                return (T)(object)Preferences.Get(key, (long)def, fileName);
            }

            throw new InvalidOperationException($"Invalid object type for property {key}.");
        }

        /// <summary>
        /// Example: GetKey("Widget", "DeviceId") returns "Widget.DeviceId", and a null property
        /// name gives "Widget.".
        /// </summary>
        internal static string GetKey(string settingHostType, [CallerMemberName] string propertyName = null)
        {
            return $"{settingHostType}.{propertyName}";
        }

        /// <summary>
        /// propertyName is passed on explicitly so the original caller's member name is kept.
        /// Without it, the inner CallerMemberName would capture "GetPermanentAppProperty".
        /// </summary>
        internal static T GetPermanentAppProperty<T>(string settingHostType, T defaultValue = default, [CallerMemberName] string propertyName = null)
        {
            return GetAppProperty(settingHostType, defaultValue, propertyName, PermanentLocalSettingsFileName);
        }

        internal static void SetPermanentAppProperty<T>(string settingHostType, T value, [CallerMemberName] string propertyName = null)
        {
            SetAppProperty(settingHostType, value, propertyName, PermanentLocalSettingsFileName);
        }
    }
}
