namespace TeltaVia.Services.Device
{
    /// <summary>
    /// Update reloads the object list, UpdateAndClearAllActiveDeviceDependentData also wipes the
    /// device's local data, PreferCache uses the cached list when there is one.
    /// </summary>
    public enum ActiveDeviceSynchronizeType
    {
        Update,
        UpdateAndClearAllActiveDeviceDependentData,
        PreferCache
    }
}
