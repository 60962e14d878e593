/*
 * Stores app settings in one named preferences container and passes every read and write to
 * PreferencesHelper with that container name. A key is built from either an owner object or a
 * string prefix, plus a property name. The device-dependent variants put the device id in front of
 * the property name, so each device keeps its own value. Clear wipes the whole container at once.
 */
using System;
using System.Runtime.CompilerServices;
using TeltaVia.Helpers;
using Xamarin.Essentials;

namespace TeltaVia.Services.Storage.PermanentLocalSettings
{
    public class PermanentLocalSettings : IPermanentLocalSettings
    {
        private const string PermanentLocalSettingsFileName = "PermanentLocalSettingsFileName";

        /// <summary>
        /// Because of CallerMemberName, a call from a property getter or setter uses that
        /// property's name unless another name is passed.
        /// </summary>
        public T GetProperty<T>(object obj, T defaultValue = default, [CallerMemberName] string propertyName = null)
        {
            return PreferencesHelper.GetProperty<T>(obj, defaultValue, propertyName, PermanentLocalSettingsFileName);
        }

        /// <summary>
        /// Unlike the object overload, this one gets no property name from the compiler, so the
        /// caller must pass it.
        /// </summary>
        public T GetProperty<T>(string propertyPrefix, T defaultValue = default, string propertyName = null)
        {
            return PreferencesHelper.GetProperty<T>(propertyPrefix, defaultValue, propertyName, PermanentLocalSettingsFileName);
        }
        
        public void SetProperty<T>(object obj, T value, [CallerMemberName] string propertyName = null)
        {
            PreferencesHelper.SetProperty(obj, value, propertyName, PermanentLocalSettingsFileName);
        }
        
        public void SetProperty<T>(string propertyPrefix, T value, string propertyName = null)
        {
            PreferencesHelper.SetProperty(propertyPrefix, value, propertyName, PermanentLocalSettingsFileName);
        }
        
        /// <summary>
        /// A null or blank device id returns the default without touching storage. For device "7"
        /// and property "Speed", the helper is asked for the name "7.Speed".
        /// </summary>
        public T GetDeviceDependentProperty<T>(object obj, string deviceId, T defaultValue = default, [CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
                return defaultValue;

            var devicePropertyName = GetDeviceDependentPropertyName(deviceId, propertyName);

            return GetProperty(obj, defaultValue, devicePropertyName);
        }
        
        public T GetDeviceDependentProperty<T>(string propertyPrefix, string deviceId, T defaultValue = default, string propertyName = null)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
                return defaultValue;

            var devicePropertyName = GetDeviceDependentPropertyName(deviceId, propertyName);

            return GetProperty(propertyPrefix, defaultValue, devicePropertyName);
        }
        
        /// <summary>
        /// A write with no device id is dropped silently instead of being stored under a shared
        /// key.
        /// </summary>
        public void SetDeviceDependentProperty<T>(object obj, string deviceId, T value, [CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
                return;

            var devicePropertyName = GetDeviceDependentPropertyName(deviceId, propertyName);

            SetProperty(obj, value, devicePropertyName);
        }
        
        public void SetDeviceDependentProperty<T>(string propertyPrefix, string deviceId, T value, string propertyName = null)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
                return;

            var devicePropertyName = GetDeviceDependentPropertyName(deviceId, propertyName);

            SetProperty(propertyPrefix, value, devicePropertyName);
        }

        /// <summary>
        /// Joins the device id and property name with a dot. A null property name throws
        /// ArgumentNullException, which can happen through the string-prefix overloads.
        /// </summary>
        private string GetDeviceDependentPropertyName(string deviceId, string propertyName)
        {
            if (deviceId == null)
                throw new ArgumentNullException(nameof(deviceId), "Текущее активное устройство неопределено");
            if (propertyName == null)
                throw new ArgumentNullException(nameof(propertyName), "Имя параметра не определено");

            return $"{deviceId}.{propertyName}";
        }

        /// <summary>
        /// Removes every key in the container, device-dependent ones included.
        /// </summary>
        public void Clear()
        {
            Preferences.Clear(PermanentLocalSettingsFileName);
        }
    }
}
