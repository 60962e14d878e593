/*
 * Loads the user's objects, with their devices and phone numbers, through API method classes and
 * maps the API items into ExtendedObject, ExtendedDevice and Phone models. The mapped array is
 * kept in a MonkeyCache barrel under a single key. GetObservableObjectsCachedAsync serves the
 * barrel unless the in-memory _isCacheInvalid flag is set or the entry is expired or missing; in
 * those cases it reloads and stores. Each create, rename, delete and phone-number call sets the
 * flag after its request returns, so the next cached async read fetches fresh data. SetCache
 * clears the flag.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MonkeyCache;
using TeltaVia.Api.Methods;
using TeltaVia.Api.Models;
using TeltaVia.Extensions;
using TeltaVia.Helpers;
using TeltaVia.Models.Device;

namespace TeltaVia.Services.Device
{
    /// <summary>
    /// The user's objects and devices from the server, with the list kept in the cache. After
    /// InvalidateCache the next cached async read loads the list again, while the synchronous read
    /// still returns the old list (it is all there is offline).
    /// </summary>
    public class ObservableObjectProvider : IObservableObjectProvider
    {
        /// <summary>
        /// The single barrel key under which the whole object array is stored.
        /// </summary>
        private const string ObservableObjectsKey = "ObservableObjects";

        private readonly IBarrel _cache;
        private readonly GetExtendedObjectsMethod _getExtendedObjectsMethod;
        private readonly CreateObjectMethod _createObjectMethod;
        private readonly CreateDeviceMethod _createDeviceMethod;
        private readonly UpdateObjectMethod _updateObjectMethod;
        private readonly DeleteObjectMethod _deleteObjectMethod;
        private readonly DeleteDeviceMethod _deleteDeviceMethod;
        private readonly ChangeDevicePasswordMethod _changeDevicePasswordMethod;
        private readonly CreateDevicePhoneNumberMethod _createDevicePhoneNumberMethod;
        private readonly UpdateDevicePhoneNumberMethod _updateDevicePhoneNumberMethod;
        /// <summary>
        /// Set by each mutating call and cleared only by SetCache. While it is true the cached
        /// async read skips the barrel, though GetObservableObjectsCached still returns the stored
        /// array.
        /// </summary>
        private bool _isCacheInvalid;

        public ObservableObjectProvider(
            IBarrel cache,
            GetExtendedObjectsMethod getExtendedObjectsMethod,
            CreateObjectMethod createObjectMethod,
            CreateDeviceMethod createDeviceMethod,
            UpdateObjectMethod updateObjectMethod,
            DeleteObjectMethod deleteObjectMethod,
            DeleteDeviceMethod deleteDeviceMethod,
            ChangeDevicePasswordMethod changeDevicePasswordMethod,
            CreateDevicePhoneNumberMethod createDevicePhoneNumberMethod,
            UpdateDevicePhoneNumberMethod updateDevicePhoneNumberMethod)
        {
            _cache = cache;
            _getExtendedObjectsMethod = getExtendedObjectsMethod;
            _createObjectMethod = createObjectMethod;
            _createDeviceMethod = createDeviceMethod;
            _updateObjectMethod = updateObjectMethod;
            _deleteObjectMethod = deleteObjectMethod;
            _deleteDeviceMethod = deleteDeviceMethod;
            _changeDevicePasswordMethod = changeDevicePasswordMethod;
            _createDevicePhoneNumberMethod = createDevicePhoneNumberMethod;
            _updateDevicePhoneNumberMethod = updateDevicePhoneNumberMethod;
        }

        public ExtendedObject[] GetObservableObjectsCached()
        {
            // Returns whatever the barrel holds under the key, or null when nothing was stored;
            // neither _isCacheInvalid nor expiry is checked here.
            return _cache.Get<ExtendedObject[]>(ObservableObjectsKey);
        }

        public async Task<ExtendedObject[]> GetObservableObjectsCachedAsync(CancellationToken ct)
        {
            // All three must hold to use the cache: not invalidated, not expired, and a non-null
            // array stored. For example, after RenameObjectAsync the flag is true, so this falls
            // through to the network even when the barrel entry is fresh.
            if (!_isCacheInvalid && !_cache.IsExpired(ObservableObjectsKey))
            {
                var cached = GetObservableObjectsCached();
                if (cached != null)
                {
                    return cached;
                }
            }

            // Reloads and stores the result, which also clears the flag. A failed request throws
            // before SetCache, leaving both the flag and the barrel as they were.
            var extendedObjects = await GetObservableObjectsAsync(ct).ConfigureAwait(false);
            SetCache(extendedObjects);
            return extendedObjects;
        }

        public async Task<ExtendedObject[]> GetObservableObjectsAsync(CancellationToken ct)
        {
            var response = await _getExtendedObjectsMethod.ExecuteAsync(new GetExtendedObjectsMethod.Request(), ct)
                .ConfigureAwait(false);
            // A null response becomes an empty array, which the cached read then stores like any
            // other result.
            return response?.Select(ToExtendedObject).ToArray() ?? new ExtendedObject[0];
        }

        public void InvalidateCache()
        {
            _isCacheInvalid = true;
        }

        public void SetCache(ExtendedObject[] extendedObjects)
        {
            // Storing the array and clearing the flag together make later cached async reads
            // return this array until another mutation or expiry.
            _cache.Add(ObservableObjectsKey, extendedObjects);
            _isCacheInvalid = false;
        }

        /// <summary>
        /// With ObjectId set the device is added to that object, otherwise a new object is created
        /// with it. Returns the new device.
        /// </summary>
        public async Task<ExtendedDevice> CreateObjectAsync(CreateObservableObjectRequest request, CancellationToken ct)
        {
            ExtendedDevice device;
            // A non-empty ObjectId adds the device to that object through CreateDeviceMethod.
            // Otherwise CreateObjectMethod creates the object, with Name and the device, in one
            // request. Both paths convert the phone number with
            // PhoneNumberHelper.ToApiPhoneNumber.
            if (!string.IsNullOrEmpty(request.ObjectId))
            {
                device = ToExtendedDevice(await _createDeviceMethod.ExecuteAsync(new CreateDeviceMethod.Request
                {
                    ObjectId = request.ObjectId,
                    Login = request.Login,
                    Password = request.Password,
                    PhoneNumber = PhoneNumberHelper.ToApiPhoneNumber(request.PhoneNumber),
                    ExternalDeviceId = request.ExternalDeviceId,
                    CapchaCode = request.CapchaCode,
                    CapchaId = request.CapchaId,
                    SmsCode = request.SmsCode,
                    Provider = request.Provider
                }, ct).ConfigureAwait(false));
            }
            else
            {
                var extendedObject = ToExtendedObject(await _createObjectMethod.ExecuteAsync(new CreateObjectMethod.Request
                {
                    Name = request.Name,
                    Login = request.Login,
                    Password = request.Password,
                    PhoneNumber = PhoneNumberHelper.ToApiPhoneNumber(request.PhoneNumber),
                    ExternalDeviceId = request.ExternalDeviceId,
                    CapchaCode = request.CapchaCode,
                    CapchaId = request.CapchaId,
                    SmsCode = request.SmsCode,
                    Provider = request.Provider
                }, ct).ConfigureAwait(false));
                // The new object's first device is returned. A null object response gives null; an
                // object with no devices also gives null, because ToExtendedObject turns null
                // Devices into an empty array.
                device = extendedObject?.Devices.FirstOrDefault();
            }

            // Invalidation runs only after the request returns; if the request throws, the flag
            // stays as it was.
            InvalidateCache();
            return device;
        }

        public async Task<ExtendedObject> RenameObjectAsync(string name, string id, CancellationToken ct)
        {
            var objectItem = await _updateObjectMethod.ExecuteAsync(new UpdateObjectMethod.Request { Id = id, Name = name }, ct)
                .ConfigureAwait(false);
            InvalidateCache();
            return ToExtendedObject(objectItem);
        }

        public async Task DeleteObjectAsync(string id, CancellationToken ct)
        {
            await _deleteObjectMethod.ExecuteAsync(new DeleteObjectMethod.Request { Id = id }, ct).ConfigureAwait(false);
            InvalidateCache();
        }

        public async Task DeleteDeviceAsync(string id, CancellationToken ct)
        {
            await _deleteDeviceMethod.ExecuteAsync(new DeleteDeviceMethod.Request { Id = id }, ct).ConfigureAwait(false);
            InvalidateCache();
        }

        /// <summary>
        /// Passes the request straight to the API method and does not set the invalidation flag.
        /// </summary>
        public Task ChangePassword(ChangeDevicePasswordMethod.Request request, CancellationToken ct)
        {
            return _changeDevicePasswordMethod.ExecuteAsync(request, ct);
        }

        public async Task<Phone> CreatePhoneNumberAsync(string deviceId, string phoneNumber, CancellationToken ct)
        {
            var phoneItem = await _createDevicePhoneNumberMethod.ExecuteAsync(new CreateDevicePhoneNumberMethod.Request
            {
                DeviceId = deviceId,
                Number = PhoneNumberHelper.ToApiPhoneNumber(phoneNumber)
            }, ct).ConfigureAwait(false);
            // The phone-number calls invalidate too, because the cached devices carry their
            // PhoneNumbers arrays.
            InvalidateCache();
            return ToPhone(phoneItem);
        }

        public async Task<Phone> UpdatePhoneNumberAsync(string deviceId, string id, string phoneNumber, CancellationToken ct)
        {
            var phoneItem = await _updateDevicePhoneNumberMethod.ExecuteAsync(new UpdateDevicePhoneNumberMethod.Request
            {
                DeviceId = deviceId,
                Id = id,
                Number = PhoneNumberHelper.ToApiPhoneNumber(phoneNumber)
            }, ct).ConfigureAwait(false);
            InvalidateCache();
            return ToPhone(phoneItem);
        }

        /// <summary>
        /// All three mappers return null for null input. Null child collections become empty
        /// arrays, so Devices and PhoneNumbers on a mapped item are never null.
        /// </summary>
        private static ExtendedObject ToExtendedObject(ObjectItem objectItem)
        {
            if (objectItem == null)
            {
                return null;
            }

            return new ExtendedObject
            {
                Id = objectItem.Id,
                Name = objectItem.Name,
                Created = objectItem.Created,
                Devices = objectItem.Devices?.Select(ToExtendedDevice).ToArray() ?? new ExtendedDevice[0]
            };
        }

        private static ExtendedDevice ToExtendedDevice(DeviceItem deviceItem)
        {
            if (deviceItem == null)
            {
                return null;
            }

            return new ExtendedDevice
            {
                Id = deviceItem.Id,
                Name = deviceItem.Name,
                Type = deviceItem.Type,
                Provider = deviceItem.Provider,
                ProviderAccountId = deviceItem.ProviderAccountId,
                Login = deviceItem.Login,
                SerialNumber = deviceItem.SerialNumber,
                Created = deviceItem.Created,
                PhoneNumbers = deviceItem.PhoneNumbers?.Select(ToPhone).ToArray() ?? new Phone[0]
            };
        }

        private static Phone ToPhone(PhoneItem phoneItem)
        {
            if (phoneItem == null)
            {
                return null;
            }

            return new Phone
            {
                Id = phoneItem.Id,
                UsageType = phoneItem.UsageType,
                Number = phoneItem.Number,
                DeviceId = phoneItem.DeviceId,
                UserId = phoneItem.UserId,
                IsHidden = phoneItem.IsHidden
            };
        }
    }
}
