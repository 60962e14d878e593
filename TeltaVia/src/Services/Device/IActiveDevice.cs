/*
 * Declares the shared state of the currently selected object and device as settable properties. It
 * also declares operations to resynchronize that state in the way an ActiveDeviceSynchronizeType
 * names, optionally aimed at one device id, and to switch to the next device when HasNextDevice is
 * true.
 */
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models.Device;

namespace TeltaVia.Services.Device
{
    /// <summary>
    /// Contract for the currently selected object and device.
    /// </summary>
    public interface IActiveDevice
    {
        ExtendedDevice Device { get; set; }
        string DeviceId { get; set; }
        string ObjectId { get; set; }
        string ObjectName { get; set; }
        string PhoneNumber { get; set; }
        string Provider { get; set; }
        string ProviderAccountId { get; set; }
        bool HasNextDevice { get; }
        Task SynchronizeActiveDeviceAsync(ActiveDeviceSynchronizeType syncType, CancellationToken cancellationToken,
            string targetDeviceId = null);
        void SwitchToNextDevice();
    }
}
