using System.Runtime.CompilerServices;

namespace TeltaVia.Services.Storage.PermanentLocalSettings
{
    /// <summary>
    /// Key-value settings persisted on disk, keyed by owner name and property name. With
    /// CallerMemberName, a property can call the getter or setter without arguments, and the key
    /// follows the property's own name. The object overloads key by the class name, while the
    /// string overloads use the prefix in its place. The device-dependent overloads also key by
    /// device id, so the same property keeps its own value for each device. Renaming a property,
    /// class or prefix changes the key, so values saved under the old key are no longer read.
    /// </summary>
    public interface IPermanentLocalSettings
    {
        /// <summary>
        ///     Аналог obj.PropertyName, но,  с сохранением на диск
        /// </summary>
        T GetProperty<T>(object obj, T defaultValue = default, [CallerMemberName] string propertyName = null);

        /// <summary>
        ///     Делает тоже самое, что и GetProperty, но исопользуя прификс вместо имени класса
        /// </summary>
        T GetProperty<T>(string propertyPrefix, T defaultValue = default,[CallerMemberName] string propertyName = null);

        /// <summary>
        ///     Аналог obj.PropertyName = value, но,  с сохранением на диск
        /// </summary>
        void SetProperty<T>(object obj, T value, [CallerMemberName] string propertyName = null);

        /// <summary>
        ///     Делает тоже самое, что и SetProperty, но использует префикс вместо имени класса
        /// </summary>
        void SetProperty<T>(string propertyPrefix, T value, [CallerMemberName] string propertyName = null);


        /// <summary>
        ///     Если объект необходимо хранить в зависимости от выбранного устройства, 
        ///     для получения используем эту функцию, передавая в неё device ID.
        ///     Для каждого устройства сохраняются свои значения.
        /// </summary>
        T GetDeviceDependentProperty<T>(object obj, string deviceId, T defaultValue = default, [CallerMemberName] string propertyName = null);

        /// <summary>
        ///     Если объект необходимо хранить в зависимости от выбранного устройства, 
        ///     для получения используем эту функцию, передавая в неё device ID.
        ///     Для каждого устройства сохраняются свои значения.
        /// </summary>
        T GetDeviceDependentProperty<T>(string propertyPrefix, string deviceId, T defaultValue = default, [CallerMemberName] string propertyName = null);

        /// <summary>
        ///     Если объект необходимо хранить в зависимости от выбранного устройства, 
        ///     для записи используем эту функцию, передавая в неё device ID.
        ///     Для каждого устройства сохраняются свои значения.
        /// </summary>
        void SetDeviceDependentProperty<T>(object obj, string deviceId, T value, [CallerMemberName] string propertyName = null);

        /// <summary>
        ///     Если объект необходимо хранить в зависимости от выбранного устройства, 
        ///     для записи используем эту функцию, передавая в неё device ID.
        ///     Для каждого устройства сохраняются свои значения.
        /// </summary>
        void SetDeviceDependentProperty<T>(string propertyPrefix, string deviceId, T value, [CallerMemberName] string propertyName = null);

        /// <summary>
        /// Removes the stored values.
        /// </summary>
        void Clear();
    }
}
