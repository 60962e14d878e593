/*
 * Contract for listing, caching and editing observable objects, along with the devices and phone
 * numbers attached to them. Readers choose between a synchronous cached read, an asynchronous
 * cached read and an uncached asynchronous fetch. InvalidateCache and SetCache let callers drop
 * the cached array or replace it directly. Create, rename, delete, password and phone operations
 * are asynchronous and take a CancellationToken.
 */
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Methods;
using TeltaVia.Models.Device;

namespace TeltaVia.Services.Device
{
    public interface IObservableObjectProvider
    {
        ExtendedObject[] GetObservableObjectsCached();
        Task<ExtendedObject[]> GetObservableObjectsCachedAsync(CancellationToken ct);
        Task<ExtendedObject[]> GetObservableObjectsAsync(CancellationToken ct);
        void InvalidateCache();
        void SetCache(ExtendedObject[] extendedObjects);
        Task<ExtendedDevice> CreateObjectAsync(CreateObservableObjectRequest request, CancellationToken ct);
        Task<ExtendedObject> RenameObjectAsync(string name, string id, CancellationToken ct);
        Task DeleteObjectAsync(string id, CancellationToken ct);
        Task DeleteDeviceAsync(string id, CancellationToken ct);
        Task ChangePassword(ChangeDevicePasswordMethod.Request request, CancellationToken ct);
        Task<Phone> CreatePhoneNumberAsync(string deviceId, string phoneNumber, CancellationToken ct);
        Task<Phone> UpdatePhoneNumberAsync(string deviceId, string id, string phoneNumber, CancellationToken ct);
    }
}
